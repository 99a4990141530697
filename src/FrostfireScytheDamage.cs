/*
 * Replaces the damage of one item, the drop prefab named by PrefabName at quality 4, with values
 * read from its own config file. A Harmony postfix on ItemData.GetDamage(int, float) passes the
 * requested quality and the computed result into ApplyDamage, which overwrites every damage type.
 * The config is created lazily from a Player.Update postfix on the local player's first update.
 * Until then, every GetDamage result is left untouched. Initialize and ApplyDamage share the
 * static entries and the initialized flag.
 */
using HarmonyLib;
using UnityEngine;
using BepInEx.Configuration;
using System.IO;
using BepInEx;

namespace WarriorGloryPlus
{
    public static class FrostfireScytheDamage
    {
        /// <summary>
        /// Matched by exact string equality against the drop prefab's name in IsTarget.
        /// </summary>
        private const string PrefabName = "ScytheHeavyFlametal_DO";

        /// <summary>
        /// Set only at the end of Initialize, after every entry is bound. ApplyDamage checks it so
        /// it never reads entries that are still null.
        /// </summary>
        private static bool initialized;

        private static ConfigEntry<bool> Enabled;

        private static ConfigEntry<float> Slash;
        private static ConfigEntry<float> Pierce;
        private static ConfigEntry<float> Blunt;

        // ELEMENTAL HASAR
        private static ConfigEntry<float> Fire;
        private static ConfigEntry<float> Frost;
        private static ConfigEntry<float> Lightning;

        // OZEL HASAR
        private static ConfigEntry<float> Poison;
        private static ConfigEntry<float> Spirit;

        /// <summary>
        /// Runs once. It creates or loads the scythe config file, binds the enable switch and the
        /// eight damage values with their defaults, writes the file and marks the class ready.
        /// </summary>
        public static void Initialize()
        {
            if (initialized)
                return;

            // The Save call below writes every bound key with its current value, so a newly
            // created file lists all defaults.
            ConfigFile cfg = new ConfigFile(
                Path.Combine(Paths.ConfigPath, "WarriorGloryPlus.Frostfire.Scythe.cfg"),
                true
            );

            Enabled = cfg.Bind(
                "01 - General",
                "Enabled",
                true
            );

            Slash = cfg.Bind(
                "02 - Damage",
                "Slash",
                270f
            );

            Pierce = cfg.Bind(
                "02 - Damage",
                "Pierce",
                50f
            );

            Blunt = cfg.Bind(
                "02 - Damage",
                "Blunt",
                35f
            );

            Fire = cfg.Bind(
                "02 - Damage",
                "Fire",
                100f
            );

            Frost = cfg.Bind(
                "02 - Damage",
                "Frost",
                100f
            );

            Lightning = cfg.Bind(
                "02 - Damage",
                "Lightning",
                50f
            );

            Poison = cfg.Bind(
                "02 - Damage",
                "Poison",
                0f
            );

            Spirit = cfg.Bind(
                "02 - Damage",
                "Spirit",
                50f
            );

            cfg.Save();

            initialized = true;

            Debug.Log(
                "[Frostfire Scythe V3] CFG hazir."
            );
        }

        /// <summary>
        /// A null item or a null drop prefab counts as no match, so items without a prefab
        /// reference never get the custom damage.
        /// </summary>
        public static bool IsTarget(
            ItemDrop.ItemData item
        )
        {
            if (item == null)
                return false;

            if (item.m_dropPrefab == null)
                return false;

            return item.m_dropPrefab.name == PrefabName;
        }

        /// <summary>
        /// Acts only when all gates pass: quality is exactly 4, the item matches, and the config is
        /// loaded and enabled. Otherwise the damage keeps whatever GetDamage computed.
        /// </summary>
        public static void ApplyDamage(
            ItemDrop.ItemData item,
            int quality,
            ref HitData.DamageTypes damage
        )
        {
            if (quality != 4)
                return;

            if (!IsTarget(item))
                return;

            if (!initialized || Enabled == null)
                return;

            if (!Enabled.Value)
                return;

            // ESKi HASAR DEGERINI SIFIRLA
            damage.m_damage = 0f;

            // Each typed value is the config value floored at zero: Slash = -10 gives m_slash 0,
            // and Slash = 300 gives 300. The generic m_damage was zeroed just above, so it cannot
            // add to these.
            damage.m_slash =
                Mathf.Max(0f, Slash.Value);

            damage.m_pierce =
                Mathf.Max(0f, Pierce.Value);

            damage.m_blunt =
                Mathf.Max(0f, Blunt.Value);

            // ELEMENTAL
            damage.m_fire =
                Mathf.Max(0f, Fire.Value);

            damage.m_frost =
                Mathf.Max(0f, Frost.Value);

            damage.m_lightning =
                Mathf.Max(0f, Lightning.Value);

            // OZEL
            damage.m_poison =
                Mathf.Max(0f, Poison.Value);

            damage.m_spirit =
                Mathf.Max(0f, Spirit.Value);
        }

        /// <summary>
        /// Targets the GetDamage(int, float) overload. __0 is its int argument, which ApplyDamage
        /// treats as the quality.
        /// </summary>
        [HarmonyPatch(
            typeof(ItemDrop.ItemData),
            "GetDamage",
            new System.Type[] {
                typeof(int),
                typeof(float)
            }
        )]
        public static class DamagePatch
        {
            // Priority.Last makes this postfix run after other postfixes on GetDamage, so the
            // configured values overwrite their changes to the result.
            [HarmonyPostfix]
            [HarmonyPriority(Priority.Last)]
            public static void Postfix(
                ItemDrop.ItemData __instance,
                int __0,
                ref HitData.DamageTypes __result
            )
            {
                FrostfireScytheDamage.ApplyDamage(
                    __instance,
                    __0,
                    ref __result
                );
            }
        }

        [HarmonyPatch(
            typeof(Player),
            "Update"
        )]
        public static class InitializePatch
        {
            /// <summary>
            /// Initializes the config on the local player's first update. Later calls only check
            /// the flag.
            /// </summary>
            public static void Postfix(
                Player __instance
            )
            {
                if (__instance == null)
                    return;

                if (__instance !=
                    Player.m_localPlayer)
                    return;

                if (!FrostfireScytheDamage.initialized)
                {
                    FrostfireScytheDamage.Initialize();
                }
            }
        }
    }
}
