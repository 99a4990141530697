/*
 * Cuts the local player's fall damage while the set is active by scaling the hit before
 * Character.Damage processes it. The percentage is bound lazily into the armour settings file.
 * Initialize waits for FrostfireConfig.Config and is retried from every local-player Update and
 * from the damage prefix, so the entry exists before the first reduced hit.
 */
using BepInEx.Configuration;

using HarmonyLib;

using System;
using System.Reflection;

using UnityEngine;

namespace WarriorGloryPlus
{
    public static class FrostfireFallDamage
    {
        private static ConfigEntry<float> fallResistance;

        private static bool initialized;
        
        public static void Initialize()
        {
            if (initialized)
                return;

            // Leaving initialized false lets the next call retry once the armour file exists.
            if (FrostfireConfig.Config == null)
                return;

            fallResistance = FrostfireConfig.Config.Bind(
                "04 - Passives",
                "FallDamageReduction",
                100f,
                new ConfigDescription(
                    "Dusme hasari direnci (%)",
                    new AcceptableValueRange<float>(
                        0f,
                        100f)));

            FrostfireConfig.Config.Save();

            initialized = true;

            Debug.Log(
                "[Frostfire] Dusme direnci hazir: %" +
                fallResistance.Value);
        }

        [HarmonyPatch(typeof(Player), "Update")]
        public static class InitializePatch
        {
            public static void Postfix(Player __instance)
            {
                if (__instance != Player.m_localPlayer)
                    return;

                FrostfireFallDamage.Initialize();
            }
        }
        
        [HarmonyPatch]
        public static class FallDamagePatch
        {
            public static MethodBase TargetMethod()
            {
                return AccessTools.Method(
                    typeof(Character),
                    "Damage",
                    new Type[]
                    {
                        typeof(HitData)
                    });
            }

            /// <summary>
            /// When Prepare returns false, Harmony skips this class, so a missing Damage(HitData)
            /// overload disables the reduction rather than failing to patch.
            /// </summary>
            public static bool Prepare()
            {
                return TargetMethod() != null;
            }

            public static void Prefix(
                Character __instance,
                HitData __0)
            {
                if (!(__instance is Player player))
                    return;

                if (__0 == null)
                    return;

                if (!FrostfireSetBonus.IsActive(player))
                    return;

                FrostfireFallDamage.Initialize();

                if (fallResistance == null)
                    return;

                // The hit type is matched by its name as text, ignoring case; every other type
                // leaves the hit unchanged.
                if (!string.Equals(
                    __0.m_hitType.ToString(),
                    "Fall",
                    StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                // Only the generic damage value is scaled: at 75 the multiplier is 0.25, so a
                // 40-point fall becomes 10, and the default 100 zeroes it.
                float multiplier =
                    1f -
                    Mathf.Clamp01(
                        fallResistance.Value / 100f);

                float original =
                    __0.m_damage.m_damage;

                __0.m_damage.m_damage *= multiplier;

                Debug.Log(
                    "[Frostfire] Dusme hasari: " +
                    original +
                    " -> " +
                    __0.m_damage.m_damage);
            }
        }
    }
}
