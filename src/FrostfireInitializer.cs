/*
 * Creates the armour settings file on the local player's first Update; its own initialized flag
 * makes every later call return at once.
 */
using HarmonyLib;
using UnityEngine;

namespace WarriorGloryPlus
{
    [HarmonyPatch(typeof(Player), "Update")]
    public static class FrostfireInitializer
    {
        private static bool initialized;

        public static void Postfix(Player __instance)
        {
            if (initialized)
                return;

            if (__instance != Player.m_localPlayer)
                return;

            FrostfireConfig.Initialize();
            
            initialized = true;
        }
    }
}
