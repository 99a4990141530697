/*
 * Appends a set-bonus block to the tooltip text of the four armour pieces. At startup Harmony uses
 * reflection to find a static GetTooltip on ItemDrop.ItemData. The postfix on that method filters
 * by prefab name and the Enabled setting, then calls BuildDescription. BuildDescription rebuilds
 * the whole block on every call from current config values, skill values and the local player's
 * set state. Nothing is cached, so changed settings appear the next time a tooltip is drawn.
 */
using System;
using System.Reflection;
using System.Text;
using HarmonyLib;
using UnityEngine;

namespace WarriorGloryPlus
{
    public static class FrostfireTooltip
    {
        /// <summary>
        /// Matches on the drop prefab's name, not the display name. A null item, or one with no
        /// drop prefab, never counts as a set piece.
        /// </summary>
        private static bool IsFrostfireItem(ItemDrop.ItemData item)
        {
            if (item == null || item.m_dropPrefab == null)
            {
                return false;
            }

            string prefab = item.m_dropPrefab.name;

            return prefab == "ArmorCharredWarlordHelmet_DO" ||
                   prefab == "ArmorCharredWarlordChest_DO" ||
                   prefab == "ArmorCharredWarlordLegs_DO" ||
                   prefab == "ArmorCharredWarlordCape_DO";
        }

        private static string BuildDescription()
        {
            StringBuilder sb = new StringBuilder();

            // Runs on every build, before any FrostfireSkills value below is read.
            FrostfireSkills.Initialize();

            // Two blank lines separate the block from the game's own tooltip text above it.
            sb.AppendLine();
            sb.AppendLine();

            sb.AppendLine("<color=#65DFFF><b>FROSTFIRE GLORY</b></color>");
            sb.AppendLine("<color=#FFD700>4 Parça Set Bonusu</color>");
            sb.AppendLine("<color=#AAAAAA>Gerekli kalite: 4</color>");
            sb.AppendLine();

            sb.AppendLine("<color=#FFD700><b>Temel Bonuslar</b></color>");

            sb.AppendLine("<color=#80FF80>Hareket hızı: +%" + FrostfireConfig.MovementSpeed.Value + "</color>");
            sb.AppendLine("<color=#80FF80>Stamina yenilenmesi: +%" + FrostfireConfig.StaminaRegen.Value + "</color>");
            sb.AppendLine("<color=#80FF80>Stamina tüketimi: -%" + FrostfireConfig.StaminaReduction.Value + "</color>");
            sb.AppendLine("<color=#80FF80>Maksimum stamina: +" + FrostfireConfig.BonusStamina.Value + "</color>");
            sb.AppendLine("<color=#80FF80>Maksimum can: +" + FrostfireConfig.BonusHealth.Value + "</color>");
            sb.AppendLine("<color=#80FF80>Can yenilenmesi: +" + FrostfireConfig.HealthRegen.Value + "/sn</color>");
            sb.AppendLine("<color=#80FF80>Taşıma kapasitesi: +" + FrostfireConfig.CarryWeight.Value + " kg</color>");

            sb.AppendLine();

            sb.AppendLine("<color=#FFD700><b>Beceri Bonusları</b></color>");

            sb.AppendLine("<color=#80FF80>Tırpan: +" + FrostfireSkills.Scythe.Value + "</color>");
            sb.AppendLine("<color=#80FF80>Bloklama: +" + FrostfireSkills.Blocking.Value + "</color>");
            sb.AppendLine("<color=#80FF80>Zıplama: +" + FrostfireSkills.Jump.Value + "</color>");

            sb.AppendLine();

            // With no local player, for example at the main menu, the block shows the inactive
            // state.
            Player player = Player.m_localPlayer;

            if (player != null && FrostfireSetBonus.IsActive(player))
            {
                sb.AppendLine("<color=#00FFAA><b>SET BONUSU AKTİF</b></color>");
            }
            else
            {
                sb.AppendLine("<color=#FF6666><b>SET BONUSU PASİF</b></color>");
                sb.AppendLine("<color=#AAAAAA>Tüm parçalar 4. seviyede ve kuşanılmış olmalıdır.</color>");
            }

            return sb.ToString();
        }

        [HarmonyPatch]
        public static class TooltipPatch
        {
            /// <summary>
            /// Returns the first static GetTooltip that returns a string and whose first parameter
            /// is an ItemDrop.ItemData. Parameters after the first are not compared.
            /// </summary>
            public static MethodBase TargetMethod()
            {
                MethodInfo[] methods = typeof(ItemDrop.ItemData).GetMethods(
                    BindingFlags.Public |
                    BindingFlags.NonPublic |
                    BindingFlags.Static
                );

                foreach (MethodInfo method in methods)
                {
                    if (method.Name != "GetTooltip")
                    {
                        continue;
                    }

                    if (method.ReturnType != typeof(string))
                    {
                        continue;
                    }

                    ParameterInfo[] parameters = method.GetParameters();

                    if (parameters.Length == 0)
                    {
                        continue;
                    }

                    if (parameters[0].ParameterType != typeof(ItemDrop.ItemData))
                    {
                        continue;
                    }

                    return method;
                }

                return null;
            }

            /// <summary>
            /// Harmony skips the patch when Prepare returns false, so tooltips stay unchanged if no
            /// matching GetTooltip exists.
            /// </summary>
            public static bool Prepare()
            {
                return TargetMethod() != null;
            }

            /// <summary>
            /// __0 is bound by position to the first argument, which TargetMethod has ensured is
            /// the item.
            /// </summary>
            public static void Postfix(ItemDrop.ItemData __0, ref string __result)
            {
                if (!IsFrostfireItem(__0))
                {
                    return;
                }

                // Checks for null because the config entry may not be bound yet when a tooltip is
                // drawn.
                if (FrostfireConfig.Enabled == null || !FrostfireConfig.Enabled.Value)
                {
                    return;
                }

                if (__result == null)
                {
                    return;
                }

                // If the header is already in the text, the block is not added again, so it
                // appears at most once.
                if (__result.Contains("FROSTFIRE GLORY"))
                {
                    return;
                }

                __result += BuildDescription();
            }
        }
    }
}
