/*
 * Postfixes both GetArmor overloads, so the override in ArmorValues applies to the item's own
 * armor and to the overload that takes an explicit quality.
 */
using HarmonyLib;
using static ItemDrop;

namespace WarriorGloryPlus
{
    [HarmonyPatch(typeof(ItemData), "GetArmor", new System.Type[] { })]
    public static class ArmorPatch
    {
        public static void Postfix(
            ItemData __instance,
            ref float __result)
        {
            // The parameterless overload has no quality argument, so the item's own m_quality is
            // used.
            ArmorValues.Apply(
                __instance,
                __instance.m_quality,
                ref __result
            );
        }
    }

    [HarmonyPatch(typeof(ItemData), "GetArmor", new System.Type[]
    {
        typeof(int),
        typeof(float)
    })]
    public static class ArmorTooltipPatch
    {
        public static void Postfix(
            ItemData __instance,
            int __0,
            ref float __result)
        {
            // __0 is the first argument, the quality the caller asked about, which may differ from
            // the item's own.
            ArmorValues.Apply(
                __instance,
                __0,
                ref __result
            );
        }
    }
}
