/*
 * Reduces each typed damage component of hits taken by the local player while the set is active,
 * using the per-type percentages in FrostfireConfig. The prefix edits the HitData in place before
 * Character.Damage runs, so the game then works with the reduced numbers.
 */
using HarmonyLib;

using System;

using UnityEngine;

namespace WarriorGloryPlus
{
    public static class FrostfireResistances
    {
        /// <summary>
        /// Removes that percent of the damage: 20 at 75 becomes 20 × 0.25 = 5. Clamp01 keeps the
        /// factor between 0 and 1, so negative values change nothing and values above 100 zero the
        /// damage.
        /// </summary>
        private static float ApplyResistance(
            float damage,
            float resistance)
        {
            return damage * (1f - Mathf.Clamp01(resistance / 100f));
        }

        [HarmonyPatch(typeof(Character), "Damage", new Type[] { typeof(HitData) })]
        public static class DamagePatch
        {
            public static void Prefix(Character __instance, HitData __0)
            {
                if (!(__instance is Player player))
                    return;

                // Hits on other players pass through unchanged.
                if (player != Player.m_localPlayer)
                    return;

                if (__0 == null)
                    return;

                if (!FrostfireSetBonus.IsActive(player))
                    return;

                __0.m_damage.m_fire = FrostfireResistances.ApplyResistance(__0.m_damage.m_fire, FrostfireConfig.FireResistance.Value);
                __0.m_damage.m_frost = FrostfireResistances.ApplyResistance(__0.m_damage.m_frost, FrostfireConfig.FrostResistance.Value);
                __0.m_damage.m_poison = FrostfireResistances.ApplyResistance(__0.m_damage.m_poison, FrostfireConfig.PoisonResistance.Value);
                __0.m_damage.m_lightning = FrostfireResistances.ApplyResistance(__0.m_damage.m_lightning, FrostfireConfig.LightningResistance.Value);
                __0.m_damage.m_spirit = FrostfireResistances.ApplyResistance(__0.m_damage.m_spirit, FrostfireConfig.SpiritResistance.Value);
                __0.m_damage.m_slash = FrostfireResistances.ApplyResistance(__0.m_damage.m_slash, FrostfireConfig.SlashResistance.Value);
                __0.m_damage.m_pierce = FrostfireResistances.ApplyResistance(__0.m_damage.m_pierce, FrostfireConfig.PierceResistance.Value);
                __0.m_damage.m_blunt = FrostfireResistances.ApplyResistance(__0.m_damage.m_blunt, FrostfireConfig.BluntResistance.Value);
            }
        }
    }
}
