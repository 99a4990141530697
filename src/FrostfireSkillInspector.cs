/*
 * Writes the local player's skill data to the log once, the first time the full-set bonus is
 * active. A Player.Update postfix reads the private m_skills field of Skills by reflection and
 * walks it as an IEnumerable. For each entry it logs every instance field, public or not, with its
 * value.
 */
using HarmonyLib;
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

namespace WarriorGloryPlus
{
    [HarmonyPatch(typeof(Player), "Update")]
    public static class FrostfireSkillInspector
    {
        /// <summary>
        /// This flag is static and never reset, so the dump happens at most once while the game
        /// runs.
        /// </summary>
        private static bool inspected;

        public static void Postfix(Player __instance)
        {
            if (inspected)
                return;

            if (__instance != Player.m_localPlayer)
                return;

            if (!FrostfireSetBonus.IsActive(__instance))
                return;

            // Set before the dump begins, so an exception or an early return still counts as the
            // one inspection and is never retried.
            inspected = true;

            Debug.Log(
                "[Frostfire Skill V2] BASLANGIC"
            );

            try
            {
                Skills skills =
                    __instance.GetSkills();

                FieldInfo skillsField =
                    AccessTools.Field(
                        typeof(Skills),
                        "m_skills"
                    );

                if (skillsField == null)
                    return;

                // Works with any collection. If the field holds a dictionary, each entry is a
                // key/value pair object, and the fields of that pair are what get logged.
                IEnumerable entries =
                    skillsField.GetValue(skills)
                    as IEnumerable;

                if (entries == null)
                    return;

                foreach (object entry in entries)
                {
                    if (entry == null)
                        continue;

                    Debug.Log(
                        "[Frostfire Skill V2] --------"
                    );

                    FieldInfo[] fields =
                        entry.GetType().GetFields(
                            BindingFlags.Instance |
                            BindingFlags.Public |
                            BindingFlags.NonPublic
                        );

                    foreach (FieldInfo field in fields)
                    {
                        object value =
                            field.GetValue(entry);

                        Debug.Log(
                            "[Frostfire Skill V2] " +
                            field.Name +
                            " = " +
                            value
                        );
                    }
                }
            }
            catch (Exception exception)
            {
                // A reflection or logging failure is logged as a warning and the end marker is
                // still written. The early returns inside try skip that marker.
                Debug.LogWarning(
                    "[Frostfire Skill V2] " +
                    exception
                );
            }

            Debug.Log(
                "[Frostfire Skill V2] BITIS"
            );
        }
    }
}
