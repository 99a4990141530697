/*
 * Creates the armour set's settings file and binds every tunable value into public static entries
 * that the patch classes read when they act. Every entry stays null until Initialize runs, which
 * FrostfireInitializer triggers on the local player's first Update. FrostfireFallDamage later
 * binds one more entry into the same ConfigFile, so one file holds both. Percentage settings go
 * through Percent, which attaches a 0 to 100 range; flat amounts bind without one.
 */
using System.IO;

using BepInEx.Configuration;

using UnityEngine;

namespace WarriorGloryPlus
{
    public static class FrostfireConfig
    {
        /// <summary>
        /// Null until Initialize assigns it; Percent binds through it and FrostfireFallDamage waits
        /// for it.
        /// </summary>
        public static ConfigFile Config;

        public static ConfigEntry<bool> Enabled;
        public static ConfigEntry<int> RequiredQuality;

        public static ConfigEntry<float> MovementSpeed;
        public static ConfigEntry<float> StaminaRegen;
        public static ConfigEntry<float> StaminaReduction;
        public static ConfigEntry<float> BonusStamina;
        public static ConfigEntry<float> BonusHealth;
        public static ConfigEntry<float> HealthRegen;
        public static ConfigEntry<float> CarryWeight;

        public static ConfigEntry<float> FireResistance;
        public static ConfigEntry<float> FrostResistance;
        public static ConfigEntry<float> PoisonResistance;
        public static ConfigEntry<float> LightningResistance;
        public static ConfigEntry<float> SpiritResistance;
        public static ConfigEntry<float> SlashResistance;
        public static ConfigEntry<float> PierceResistance;
        public static ConfigEntry<float> BluntResistance;

        public static ConfigEntry<bool> FreezeImmunity;
        public static ConfigEntry<bool> WetImmunity;
        public static ConfigEntry<bool> DoubleJump;
        public static ConfigEntry<bool> PassiveShield;
        public static ConfigEntry<bool> AutoRepair;
        public static ConfigEntry<bool> SlowImmunity;

        public static ConfigEntry<float> JumpHeight;
        public static ConfigEntry<float> PassiveShieldHealth;
        public static ConfigEntry<float> PassiveShieldCooldown;
        public static ConfigEntry<float> RepairInterval;
        public static ConfigEntry<float> RepairAmount;

        public static ConfigEntry<bool> ActiveShield;
        public static ConfigEntry<KeyCode> AbilityKey;
        public static ConfigEntry<float> AbilityCooldown;
        public static ConfigEntry<float> AbilityDuration;
        public static ConfigEntry<float> ShieldReduction;

        public static ConfigEntry<bool> ShowSetIcon;
        public static ConfigEntry<bool> ShowCooldown;
        public static ConfigEntry<bool> ShowNotifications;
        public static ConfigEntry<float> UIScale;

        /// <summary>
        /// Set only after binding and saving finish, so later calls return at once and never
        /// recreate the file.
        /// </summary>
        private static bool initialized;

        public static void Initialize()
        {
            if (initialized)
            {
                return;
            }

            // With true, a missing file is written at once; an existing file is loaded, and each
            // Bind below then returns its stored value rather than the default.
            Config = new ConfigFile(
                Path.Combine(BepInEx.Paths.ConfigPath, "WarriorGloryPlus.Frostfire.cfg"),
                true);

            // The numeric prefixes make the section names sort in the order shown.
            Enabled = Config.Bind("01 - General", "Enabled", true, "Frostfire set bonuslarini etkinlestir.");
            RequiredQuality = Config.Bind("01 - General", "RequiredQuality", 4, "Gerekli zirh seviyesi.");

            MovementSpeed = Percent("02 - Stats", "MovementSpeed", 7.5f);
            StaminaRegen = Percent("02 - Stats", "StaminaRegen", 100f);
            StaminaReduction = Percent("02 - Stats", "StaminaReduction", 30f);
            BonusStamina = Config.Bind("02 - Stats", "BonusStamina", 150f, "Ekstra maksimum stamina bonusu.");
            BonusHealth = Config.Bind("02 - Stats", "BonusHealth", 100f, "Maksimum can bonusu.");
            HealthRegen = Config.Bind("02 - Stats", "HealthRegenPerSecond", 7f, "Saniyede yenilenen can.");
            CarryWeight = Config.Bind("02 - Stats", "CarryWeight", 150f, "Ek tasima kapasitesi.");

            // Each value is the share of that damage type removed; FrostfireResistances turns 75
            // into a factor of 0.25, and 100 removes that damage type entirely.
            FireResistance = Percent("03 - Resistances", "Fire", 100f);
            FrostResistance = Percent("03 - Resistances", "Frost", 75f);
            PoisonResistance = Percent("03 - Resistances", "Poison", 50f);
            LightningResistance = Percent("03 - Resistances", "Lightning", 50f);
            SpiritResistance = Percent("03 - Resistances", "Spirit", 50f);
            SlashResistance = Percent("03 - Resistances", "Slash", 50f);
            PierceResistance = Percent("03 - Resistances", "Pierce", 100f);
            BluntResistance = Percent("03 - Resistances", "Blunt", 50f);

            // FrostfireImmunities reads the freeze, wet and slow toggles, and FrostfireJump reads
            // DoubleJump, on each qualifying Update.
            FreezeImmunity = Config.Bind("04 - Passives", "FreezeImmunity", true);
            WetImmunity = Config.Bind("04 - Passives", "WetImmunity", true);
            DoubleJump = Config.Bind("04 - Passives", "DoubleJump", true);
            PassiveShield = Config.Bind("04 - Passives", "PassiveShield", true);
            AutoRepair = Config.Bind("04 - Passives", "AutoRepair", true);
            SlowImmunity = Config.Bind("04 - Passives", "SlowImmunity", true);

            // FrostfireJump turns 30 into a multiplier of 1.3 and scales jump force by its square
            // root, about 1.14.
            JumpHeight = Percent("04 - Passives", "JumpHeight", 30f);
            PassiveShieldHealth = Config.Bind("04 - Passives", "PassiveShieldHealth", 150f, "Pasif kalkan kapasitesi.");
            PassiveShieldCooldown = Config.Bind("04 - Passives", "PassiveShieldCooldown", 30f, "Pasif kalkan yenilenme suresi.");
            RepairInterval = Config.Bind("04 - Passives", "RepairInterval", 5f, "Onarim araligi, saniye.");
            RepairAmount = Config.Bind("04 - Passives", "RepairAmount", 2f, "Her aralikta onarilan dayaniklilik.");

            // Same key name as the general switch, but a separate entry, since entries are keyed
            // by section and key together.
            ActiveShield = Config.Bind("05 - Active Ability", "Enabled", true);
            // Stored in the file as the KeyCode member's name.
            AbilityKey = Config.Bind("05 - Active Ability", "AbilityKey", KeyCode.G, "Frostfire Shield etkinlestirme tusu.");
            AbilityCooldown = Config.Bind("05 - Active Ability", "Cooldown", 60f, "Bekleme suresi, saniye.");
            AbilityDuration = Config.Bind("05 - Active Ability", "Duration", 10f, "Yetenek suresi, saniye.");
            ShieldReduction = Percent("05 - Active Ability", "DamageReduction", 90f);

            ShowSetIcon = Config.Bind("06 - Interface", "ShowSetIcon", true);
            ShowCooldown = Config.Bind("06 - Interface", "ShowCooldown", true);
            ShowNotifications = Config.Bind("06 - Interface", "ShowNotifications", true);
            UIScale = Config.Bind("06 - Interface", "UIScale", 1f, "Arayuz boyutu.");

            // Writes every bound entry, so keys missing from an older file are added with their
            // defaults.
            Config.Save();
            initialized = true;

            UnityEngine.Debug.Log("[Frostfire] CFG sistemi hazir.");
            UnityEngine.Debug.Log("[Frostfire] Bonus stamina: " + BonusStamina.Value);
            UnityEngine.Debug.Log("[Frostfire] Bonus health: " + BonusHealth.Value);
        }

        /// <summary>
        /// Range-limited float binding: BepInEx clamps the value to 0 to 100, so 150 written in the
        /// file reads back as 100. Config must be assigned before this is called.
        /// </summary>
        private static ConfigEntry<float> Percent(string section, string key, float defaultValue)
        {
            return Config.Bind(
                section,
                key,
                defaultValue,
                new ConfigDescription(
                    "Yuzde degeri.",
                    new AcceptableValueRange<float>(0f, 100f)));
        }
    }
}
