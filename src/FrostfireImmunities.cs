/*
 * Strips cold, wet and slowing status effects from the local player while the set is active, each
 * group behind its own toggle in FrostfireConfig. The Update postfix runs at most once every 0.1
 * seconds through the shared nextCheck time. Each pass hashes an effect name and removes the
 * effect only if the status effect manager reports it present.
 */
using HarmonyLib;

using UnityEngine;

namespace WarriorGloryPlus
{
    public static class FrostfireImmunities
    {
        private static float nextCheck;

        /// <summary>
        /// Runs two multiply-by-33-then-XOR accumulators, with characters at even indexes feeding
        /// hash1 and odd ones feeding hash2, then combines them; int overflow wraps in the default
        /// unchecked context. For "Wet", 'W' and 't' go into hash1 and 'e' into hash2, and the loop
        /// ends when i+1 reaches the length.
        /// </summary>
        private static int StableHash(string text)
        {
            int hash1 = 5381;
            int hash2 = hash1;

            for (int i = 0; i < text.Length; i += 2)
            {
                hash1 = ((hash1 << 5) + hash1)
                    ^ text[i];

                if (i + 1 >= text.Length)
                    break;

                hash2 = ((hash2 << 5) + hash2)
                    ^ text[i + 1];
            }

            return hash1 + (hash2 * 1566083941);
        }

        private static void RemoveEffect(
            Player player,
            string effectName)
        {
            SEMan seMan = player.GetSEMan();

            if (seMan == null)
                return;

            int hash = StableHash(effectName);

            if (!seMan.HaveStatusEffect(hash))
                return;

            seMan.RemoveStatusEffect(
                hash,
                false);
        }

        [HarmonyPatch(typeof(Player), "Update")]
        public static class ImmunityPatch
        {
            public static void Postfix(Player __instance)
            {
                if (__instance != Player.m_localPlayer)
                    return;

                if (!FrostfireSetBonus.IsActive(__instance))
                    return;
                
                if (Time.time < nextCheck)
                    return;

                nextCheck = Time.time + 0.1f;

                if (FrostfireConfig.FreezeImmunity.Value)
                {
                    RemoveEffect(
                        __instance,
                        "Cold");

                    RemoveEffect(
                        __instance,
                        "Freezing");
                }

                if (FrostfireConfig.WetImmunity.Value)
                {
                    RemoveEffect(
                        __instance,
                        "Wet");
                }

                if (FrostfireConfig.SlowImmunity.Value)
                {
                    RemoveEffect(
                        __instance,
                        "Frost");
                }
            }
        }
    }
}
