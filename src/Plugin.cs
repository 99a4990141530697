/*
 * Loads as a BepInEx plugin, applies every Harmony patch in the assembly on Awake, then logs a
 * load message.
 */
using BepInEx;
using HarmonyLib;

namespace WarriorGloryPlus
{
    [BepInPlugin("custom.warriorgloryplus", "Warrior Glory Plus", "1.0.3")]
    public class Plugin : BaseUnityPlugin
    {
        private void Awake()
        {
            new Harmony("custom.warriorgloryplus").PatchAll();

            Logger.LogInfo("Warrior Glory Plus 1.0.2 yuklendi!");
        }
    }
}
