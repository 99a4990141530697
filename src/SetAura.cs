/*
 * Checks whether the player wears all four set pieces at quality 4. It reads the Player's
 * equipment fields by name through reflection and compares each item's drop prefab name.
 */
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace WarriorGloryPlus
{
    public static class SetAura
    {
        private static bool CheckItem(
            Player player,
            string fieldName,
            string prefab)
        {
            // The field is looked up by name on every call; a name not found on Player makes the
            // check fail instead of throwing.
            FieldInfo field =
                AccessTools.Field(
                    typeof(Player),
                    fieldName
                );

            if (field == null)
            {
                return false;
            }

            ItemDrop.ItemData item =
                field.GetValue(player) as ItemDrop.ItemData;

            if (item == null)
            {
                return false;
            }

            // Only quality exactly 4 counts; any higher or lower value fails.
            if (item.m_quality != 4)
            {
                return false;
            }

            if (item.m_dropPrefab == null)
            {
                return false;
            }

            return item.m_dropPrefab.name == prefab;
        }

        public static bool HasFullSet(Player player)
        {
            // The && chain short-circuits, so the first missing or wrong piece ends the check.
            return
                CheckItem(
                    player,
                    "m_helmetItem",
                    "ArmorCharredWarlordHelmet_DO"
                ) &&

                CheckItem(
                    player,
                    "m_chestItem",
                    "ArmorCharredWarlordChest_DO"
                ) &&

                CheckItem(
                    player,
                    "m_legItem",
                    "ArmorCharredWarlordLegs_DO"
                ) &&

                CheckItem(
                    player,
                    "m_shoulderItem",
                    "ArmorCharredWarlordCape_DO"
                );
        }
    }
}
