/*
 * Replaces the computed armor of four fixed prefabs at quality 4 and leaves every other item's
 * value as the game computed it.
 */
using static ItemDrop;

namespace WarriorGloryPlus
{
    public static class ArmorValues
    {
        public static void Apply(ItemData item, int quality, ref float result)
        {
            // Lower or higher qualities keep their normal armor.
            if (quality != 4)
                return;

            if (item == null || item.m_dropPrefab == null)
                return;

            string prefab = item.m_dropPrefab.name;

            if (prefab == "ArmorCharredWarlordHelmet_DO" ||
                prefab == "ArmorCharredWarlordChest_DO" ||
                prefab == "ArmorCharredWarlordLegs_DO")
            {
                // Helmet, chest and legs all get the same fixed 85, replacing the computed value
                // rather than adding to it.
                result = 85f;
                return;
            }

            if (prefab == "ArmorCharredWarlordCape_DO")
            {
                result = 30f;
            }
        }
    }
}
