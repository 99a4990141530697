/*
 * Applies full-set bonuses for the local player through Harmony patches on Player. These are extra
 * health and stamina in the food totals, extra carry weight, cheaper stamina use, faster stamina
 * regeneration, a higher movement modifier and a once-per-second heal. Every patch checks
 * IsActive, which requires the local player, a loaded and enabled FrostfireConfig, and
 * SetAura.HasFullSet. The Update postfix loads that config when it is missing, so bonuses stay off
 * until the local player's first update. It also tracks on/off changes in the shared static fields
 * to log them and to time the heal.
 */
using HarmonyLib;
using System;
using System.Reflection;
using UnityEngine;

namespace WarriorGloryPlus
{
    public static class FrostfireSetBonus
    {
        /// <summary>
        /// The last local player seen by the Update postfix. A different instance resets the
        /// tracking fields.
        /// </summary>
        private static Player currentPlayer;
        private static bool wasActive;
        /// <summary>
        /// The Time.time before which no heal tick runs.
        /// </summary>
        private static float nextHeal;

        /// <summary>
        /// Returns false for any player other than the local one, so only the local player receives
        /// these bonuses.
        /// </summary>
        public static bool IsActive(Player player)
        {
            if (player == null) return false;
            if (player != Player.m_localPlayer) return false;
            if (FrostfireConfig.Enabled == null) return false;
            if (!FrostfireConfig.Enabled.Value) return false;

            return SetAura.HasFullSet(player);
        }

        [HarmonyPatch(typeof(Player), "GetTotalFoodValue")]
        public static class FoodBonusPatch
        {
            /// <summary>
            /// Adds the configured amounts to the totals computed by the original method. Eitr is
            /// left unchanged.
            /// </summary>
            public static void Postfix(Player __instance, ref float hp, ref float stamina, ref float eitr)
            {
                if (!FrostfireSetBonus.IsActive(__instance)) return;

                hp += FrostfireConfig.BonusHealth.Value;
                stamina += FrostfireConfig.BonusStamina.Value;
            }
        }

        [HarmonyPatch(typeof(Player), "GetMaxCarryWeight")]
        public static class CarryWeightPatch
        {
            public static void Postfix(Player __instance, ref float __result)
            {
                if (!FrostfireSetBonus.IsActive(__instance)) return;

                __result += FrostfireConfig.CarryWeight.Value;
            }
        }

        [HarmonyPatch(typeof(Player), "UseStamina")]
        public static class StaminaUsePatch
        {
            /// <summary>
            /// Scales the stamina cost before it is spent. StaminaReduction is a percent clamped to
            /// 0..100: 25 multiplies the cost by 0.75, and 150 clamps to 100, making the cost 0.
            /// </summary>
            public static void Prefix(Player __instance, ref float __0)
            {
                if (!FrostfireSetBonus.IsActive(__instance)) return;

                float reduction =
                    Mathf.Clamp01(FrostfireConfig.StaminaReduction.Value / 100f);

                __0 *= 1f - reduction;
            }
        }

        /// <summary>
        /// Targeted through Prepare and TargetMethod, so Harmony skips the patch with a warning
        /// when m_staminaRegen or UpdateStats is missing or the field is not a float.
        /// </summary>
        [HarmonyPatch]
        public static class StaminaRegenPatch
        {
            private static FieldInfo regenField;

            public static bool Prepare()
            {
                regenField =
                    AccessTools.Field(
                        typeof(Player),
                        "m_staminaRegen"
                    );

                MethodInfo updateStats =
                    AccessTools.Method(
                        typeof(Player),
                        "UpdateStats"
                    );

                if (regenField == null ||
                    updateStats == null ||
                    regenField.FieldType != typeof(float))
                {
                    Debug.LogWarning(
                        "[Frostfire] Stamina regen API bulunamadi."
                    );

                    return false;
                }

                return true;
            }

            public static MethodBase TargetMethod()
            {
                return AccessTools.Method(
                    typeof(Player),
                    "UpdateStats"
                );
            }

            /// <summary>
            /// Raises m_staminaRegen only for the duration of UpdateStats. StaminaRegen is a
            /// percent: 50 turns a regen of 10 into 10 × 1.5 = 15. The original value is saved in
            /// __state, and null there means nothing was changed.
            /// </summary>
            public static void Prefix(
                Player __instance,
                ref float? __state
            )
            {
                __state = null;

                if (!FrostfireSetBonus.IsActive(__instance))
                    return;

                float original =
                    (float)regenField.GetValue(__instance);

                __state = original;

                float multiplier =
                    FrostfireConfig.StaminaRegen.Value / 100f;

                regenField.SetValue(
                    __instance,
                    original * (1f + multiplier)
                );
            }

            /// <summary>
            /// Runs after UpdateStats even if it throws, and puts the saved regen back so the
            /// increase never builds up across calls. Returning __exception rethrows it unchanged,
            /// or returns null when there was none.
            /// </summary>
            public static Exception Finalizer(
                Player __instance,
                float? __state,
                Exception __exception)
            {
                if (__state.HasValue)
                {
                    regenField.SetValue(
                        __instance,
                        __state.Value
                    );
                }

                return __exception;
            }
        }

        [HarmonyPatch]
        public static class MovementSpeedPatch
        {
            /// <summary>
            /// Returns false when GetEquipmentMovementModifier with no parameters is missing or
            /// does not return float, so Harmony skips the patch.
            /// </summary>
            public static bool Prepare()
            {
                MethodInfo move =
                    AccessTools.Method(
                        typeof(Player),
                        "GetEquipmentMovementModifier",
                        Type.EmptyTypes
                    );

                if (move == null ||
                    move.ReturnType != typeof(float))
                {
                    Debug.LogWarning(
                        "[Frostfire] Movement API bulunamadi."
                    );

                    return false;
                }

                return true;
            }

            public static MethodBase TargetMethod()
            {
                return AccessTools.Method(
                    typeof(Player),
                    "GetEquipmentMovementModifier",
                    Type.EmptyTypes
                );
            }

            public static void Postfix(
                Player __instance,
                ref float __result)
            {
                if (!FrostfireSetBonus.IsActive(__instance))
                    return;

                // Converts the percent to a fraction and adds it to the modifier: a MovementSpeed
                // of 10 adds 0.1.
                float bonus =
                    FrostfireConfig.MovementSpeed.Value / 100f;

                __result += bonus;
            }
        }

        [HarmonyPatch(typeof(Player), "Update")]
        public static class PlayerUpdatePatch
        {
            public static void Postfix(Player __instance)
            {
                if (__instance != Player.m_localPlayer)
                    return;

                // Creates the config lazily here. Until it exists, IsActive returns false for
                // every patch.
                if (FrostfireConfig.Enabled == null)
                    FrostfireConfig.Initialize();

                // A new local player instance starts as inactive, so its first active check is
                // logged as a change and its first heal waits a second.
                if (currentPlayer != __instance)
                {
                    currentPlayer = __instance;
                    wasActive = false;
                    nextHeal = Time.time + 1f;
                }

                bool active =
                    FrostfireSetBonus.IsActive(__instance);

                // Every on/off transition restarts the heal timer, so the first heal comes one
                // second after the set is completed.
                if (active != wasActive)
                {
                    wasActive = active;

                    nextHeal = Time.time + 1f;

                    Debug.Log(
                        active
                            ? "[Frostfire] Set bonuslari AKTIF."
                            : "[Frostfire] Set bonuslari KAPALI."
                    );

                    if (active)
                    {
                        Debug.Log(
                            "[Frostfire] Bonus can: " +
                            FrostfireConfig.BonusHealth.Value
                        );

                        Debug.Log(
                            "[Frostfire] Bonus stamina: " +
                            FrostfireConfig.BonusStamina.Value
                        );

                        Debug.Log(
                            "[Frostfire] Tasima bonusu: " +
                            FrostfireConfig.CarryWeight.Value
                        );

                        Debug.Log(
                            "[Frostfire] Hareket hizi: %" +
                            FrostfireConfig.MovementSpeed.Value
                        );

                        Debug.Log(
                            "[Frostfire] Stamina regen: %" +
                            FrostfireConfig.StaminaRegen.Value
                        );
                    }
                }

                // Heals at most once per second while the bonus is active and the player is alive.
                // nextHeal is advanced before the amount and health checks, so a skipped tick at
                // full health or zero HealthRegen still waits a full second.
                if (!active) return;
                if (__instance.IsDead()) return;
                if (Time.time < nextHeal) return;

                nextHeal = Time.time + 1f;

                float regen =
                    Mathf.Max(
                        0f,
                        FrostfireConfig.HealthRegen.Value
                    );

                if (regen <= 0f) return;
                if (__instance.GetHealth() >= __instance.GetMaxHealth()) return;

                __instance.Heal(regen, true);
            }
        }
    }
}
