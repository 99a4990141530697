/*
 * Adds configured flat amounts to three skill levels of the local player while the full-set bonus
 * is active. The values come from a separate config file created once by Initialize. Both the
 * Update postfix and GetBonus call Initialize, so the entries exist before any lookup. The
 * GetSkillLevel postfix asks GetBonus for the skill's amount and clamps the raised level to
 * 0..100.
 */
using HarmonyLib;
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using BepInEx.Configuration;
using BepInEx;

namespace WarriorGloryPlus
{
    public static class FrostfireSkills
    {
        public static ConfigEntry<float> Scythe;
        public static ConfigEntry<float> Blocking;
        public static ConfigEntry<float> Jump;

        /// <summary>
        /// Compared against the skill type's numeric value in GetBonus, not against a named enum
        /// member.
        /// </summary>
        public const int ScytheID = 343745447;

        private static bool initialized;

        public static void Initialize()
        {
            if (initialized)
                return;

            ConfigFile cfg =
                new ConfigFile(
                    Path.Combine(
                        Paths.ConfigPath,
                        "WarriorGloryPlus.Frostfire.Skills.cfg"
                    ),
                    true
                );

            Scythe =
                cfg.Bind(
                    "07 - Skill Bonuses",
                    "Scythe",
                    20f,
                    "Tirpan beceri bonusu"
                );

            Blocking =
                cfg.Bind(
                    "07 - Skill Bonuses",
                    "Blocking",
                    20f,
                    "Bloklama beceri bonusu"
                );

            Jump =
                cfg.Bind(
                    "07 - Skill Bonuses",
                    "Jump",
                    15f,
                    "Ziplama beceri bonusu"
                );

            cfg.Save();

            initialized = true;

            Debug.Log(
                "[Frostfire Skills V2] Hazir."
            );

            Debug.Log(
                "[Frostfire Skills V2] Tirpan ID: " +
                ScytheID
            );
        }

        /// <summary>
        /// Calls Initialize first, so it works even before the Update postfix has run. Skills other
        /// than the three configured ones get 0.
        /// </summary>
        public static float GetBonus(
            Skills.SkillType skill)
        {
            Initialize();

            if ((int)skill == ScytheID)
                return Scythe.Value;

            if (skill == Skills.SkillType.Blocking)
                return Blocking.Value;

            if (skill == Skills.SkillType.Jump)
                return Jump.Value;

            return 0f;
        }

        [HarmonyPatch]
        public static class SkillLevelPatch
        {
            /// <summary>
            /// Looks up the GetSkillLevel overload that takes one SkillType. Prepare reuses this
            /// lookup and disables the patch when the method is missing or does not return float.
            /// </summary>
            public static MethodBase TargetMethod()
            {
                return AccessTools.Method(
                    typeof(Skills),
                    "GetSkillLevel",
                    new Type[] {
                        typeof(Skills.SkillType)
                    }
                );
            }

            public static bool Prepare()
            {
                MethodInfo method =
                    TargetMethod() as MethodInfo;

                return method != null &&
                       method.ReturnType == typeof(float);
            }

            /// <summary>
            /// Adjusts only the Skills instance that belongs to the local player, so other
            /// characters' levels stay as computed. For example, level 90 with Blocking set to 20
            /// gives min(110, 100) = 100. A negative config value can lower a level, but never
            /// below 0.
            /// </summary>
            public static void Postfix(
                Skills __instance,
                Skills.SkillType __0,
                ref float __result)
            {
                Player player =
                    Player.m_localPlayer;

                if (player == null)
                    return;

                if (player.GetSkills() != __instance)
                    return;

                if (!FrostfireSetBonus.IsActive(player))
                    return;

                float bonus =
                    FrostfireSkills.GetBonus(__0);

                // A zero bonus returns before the clamp, so skills without a bonus keep their
                // exact original value, even outside 0..100.
                if (bonus == 0f)
                    return;

                __result =
                    Mathf.Clamp(
                        __result + bonus,
                        0f,
                        100f
                    );
            }
        }

        [HarmonyPatch(typeof(Player), "Update")]
        public static class InitializePatch
        {
            /// <summary>
            /// Initialize returns at once after its first call, so running it every frame costs
            /// only the flag check.
            /// </summary>
            public static void Postfix(Player __instance)
            {
                if (__instance != Player.m_localPlayer)
                    return;

                FrostfireSkills.Initialize();
            }
        }
    }
}
