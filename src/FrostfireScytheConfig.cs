/*
 * Creates a second settings file for the scythe's abilities and exposes each value as a public
 * static entry. The entries cover life steal, stamina steal, freeze and chain lightning chances,
 * an active ability and visual-effect toggles. InitializePatch calls Initialize from every
 * local-player Update, and the initialized flag makes every call after the first return
 * immediately, so the entries are null only until the local player first updates. Chance and
 * percentage values bind through BindPercent with a 0 to 100 range; counts, durations and damage
 * accept any value.
 */
using System.IO;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace WarriorGloryPlus
{
    public static class FrostfireScytheConfig
    {
        public static ConfigFile Config;
        /// <summary>
        /// Set after binding and saving, so the file is opened and bound only once.
        /// </summary>
        private static bool initialized;

        public static ConfigEntry<bool> Enabled;
        public static ConfigEntry<int> RequiredQuality;

        public static ConfigEntry<bool> LifeStealEnabled;
        public static ConfigEntry<float> LifeStealPercent;

        public static ConfigEntry<bool> StaminaStealEnabled;
        public static ConfigEntry<float> StaminaPerHit;

        public static ConfigEntry<bool> FreezeEnabled;
        public static ConfigEntry<float> FreezeChance;
        public static ConfigEntry<float> FreezeDuration;

        public static ConfigEntry<bool> LightningEnabled;
        public static ConfigEntry<float> LightningChance;
        public static ConfigEntry<int> LightningTargets;
        public static ConfigEntry<float> LightningDamage;

        public static ConfigEntry<bool> AbilityEnabled;
        public static ConfigEntry<string> AbilityName;
        public static ConfigEntry<float> AbilityCooldown;
        public static ConfigEntry<KeyCode> AbilityKey;

        public static ConfigEntry<bool> VisualEffects;
        public static ConfigEntry<bool> FrostFlames;
        public static ConfigEntry<bool> LightningEffects;
        public static ConfigEntry<bool> WeaponGlow;
        public static ConfigEntry<bool> AttackTrail;

        public static void Initialize()
        {
            if (initialized)
                return;

            // Kept apart from the armour file. With true, a missing file is written at once, and
            // an existing file supplies its stored values instead of the defaults below.
            Config = new ConfigFile(
                Path.Combine(
                    BepInEx.Paths.ConfigPath,
                    "WarriorGloryPlus.Frostfire.ScytheAbilities.cfg"),
                true);

            // Several sections reuse the key Enabled; each is a separate entry because entries are
            // keyed by section and key together.
            Enabled = Config.Bind(
                "01 - General",
                "Enabled",
                true);

            RequiredQuality = Config.Bind(
                "01 - General",
                "RequiredQuality",
                4);

            LifeStealEnabled = Config.Bind(
                "02 - Life Steal",
                "Enabled",
                true);

            LifeStealPercent = BindPercent(
                "02 - Life Steal",
                "LifeStealPercent",
                5f);

            StaminaStealEnabled = Config.Bind(
                "03 - Stamina Steal",
                "Enabled",
                true);

            // A flat amount, so it is bound without a range.
            StaminaPerHit = Config.Bind(
                "03 - Stamina Steal",
                "StaminaPerHit",
                10f);

            FreezeEnabled = Config.Bind(
                "04 - Freeze",
                "Enabled",
                true);

            FreezeChance = BindPercent(
                "04 - Freeze",
                "Chance",
                15f);

            FreezeDuration = Config.Bind(
                "04 - Freeze",
                "Duration",
                3f);

            LightningEnabled = Config.Bind(
                "05 - Chain Lightning",
                "Enabled",
                true);

            LightningChance = BindPercent(
                "05 - Chain Lightning",
                "Chance",
                25f);

            // An int with no bounds, so zero or negative counts are kept as written.
            LightningTargets = Config.Bind(
                "05 - Chain Lightning",
                "Targets",
                3);

            LightningDamage = Config.Bind(
                "05 - Chain Lightning",
                "Damage",
                50f);

            AbilityEnabled = Config.Bind(
                "06 - Active Ability",
                "Enabled",
                true);

            AbilityName = Config.Bind(
                "06 - Active Ability",
                "Name",
                "Frostfire Storm");

            AbilityCooldown = Config.Bind(
                "06 - Active Ability",
                "Cooldown",
                45f);

            AbilityKey = Config.Bind(
                "06 - Active Ability",
                "Key",
                KeyCode.G);
                
                VisualEffects = Config.Bind(
                    "07 - Visual Effects",
                    "Enabled",
                    true);

                FrostFlames = Config.Bind(
                    "07 - Visual Effects",
                    "FrostFlames",
                    true);

                LightningEffects = Config.Bind(
                    "07 - Visual Effects",
                    "LightningEffects",
                    true);

                WeaponGlow = Config.Bind(
                    "07 - Visual Effects",
                    "WeaponGlow",
                    true);

                AttackTrail = Config.Bind(
                    "07 - Visual Effects",
                    "AttackTrail",
                    true);

            // Saving writes any entries missing from an existing file, using their defaults.
            Config.Save();

            initialized = true;

            // This summary is logged only on the initializing call.
            Debug.Log(
                "[Frostfire Scythe] Ability CFG hazir.");

            Debug.Log(
                "[Frostfire Scythe] Life Steal: %" +
                LifeStealPercent.Value);

            Debug.Log(
                "[Frostfire Scythe] Stamina: " +
                StaminaPerHit.Value);

            Debug.Log(
                "[Frostfire Scythe] Freeze Chance: %" +
                FreezeChance.Value);

            Debug.Log(
                "[Frostfire Scythe] Lightning Chance: %" +
                LightningChance.Value);

            Debug.Log(
                "[Frostfire Scythe] Ability Cooldown: " +
                AbilityCooldown.Value);
        }

        /// <summary>
        /// Same pattern as FrostfireConfig.Percent: the range makes BepInEx clamp the stored value,
        /// so 120 is read as 100. Config must already be assigned.
        /// </summary>
        private static ConfigEntry<float> BindPercent(
            string section,
            string key,
            float defaultValue)
        {
            return Config.Bind(
                section,
                key,
                defaultValue,
                new ConfigDescription(
                    "Percentage value",
                    new AcceptableValueRange<float>(
                        0f,
                        100f)));
        }
        [HarmonyPatch(typeof(Player), "Update")]
        public static class InitializePatch
        {
            /// <summary>
            /// Runs on every Update of the local player; after the first call, Initialize returns
            /// at its guard.
            /// </summary>
            public static void Postfix(Player __instance)
            {
                if (__instance != Player.m_localPlayer)
                    return;

                FrostfireScytheConfig.Initialize();
            }
        }
        
    }
}
