/*
 * Each time the local player puts on the full set, logs once every skinned mesh on the player with
 * its bones, materials and shaders, and which of a fixed list of color and texture properties each
 * material has. The one-shot flag is cleared whenever SetAura.HasFullSet returns false, so taking
 * the set off and on again produces a fresh dump.
 */
using HarmonyLib;
using UnityEngine;

namespace WarriorGloryPlus
{
    [HarmonyPatch(typeof(Player), "Update")]
    public static class ArmorInspector
    {
        private static bool inspected = false;

        public static void Postfix(Player __instance)
        {
            // Patching Player.Update runs this for every player instance; only the local one is
            // inspected.
            if (__instance != Player.m_localPlayer)
                return;

            if (!SetAura.HasFullSet(__instance))
            {
                inspected = false;
                return;
            }

            if (inspected)
                return;

            inspected = true;

            Debug.Log("[ArmorInspector] BASLANGIC");

            // true includes inactive children, so meshes hidden at the moment are listed too.
            SkinnedMeshRenderer[] renderers =
                __instance.GetComponentsInChildren<SkinnedMeshRenderer>(true);

            foreach (SkinnedMeshRenderer smr in renderers)
            {
                Debug.Log("[ArmorInspector] MODEL: " + smr.name);

                Transform[] bones = smr.bones;

                foreach (Transform bone in bones)
                {
                    // Null bone slots are skipped rather than logged.
                    if (bone == null)
                        continue;

                    Debug.Log("[ArmorInspector] BONE: " + bone.name);
                }

                Material[] mats = smr.sharedMaterials;

                foreach (Material mat in mats)
                {
                    if (mat == null)
                        continue;

                    Debug.Log("[ArmorInspector] MATERIAL: " + mat.name);

                    if (mat.shader != null)
                    {
                        Debug.Log("[ArmorInspector] SHADER: " +
                            mat.shader.name);
                    }

                    string[] props = new string[]
                    {
                        "_EmissionColor",
                        "_EmissionMap",
                        "_EmissiveColor",
                        "_MainTex",
                        "_Color",
                        "_BaseColor",
                        "_BaseMap"
                    };

                    foreach (string p in props)
                    {
                        // Only properties the material's shader actually has are logged, so the
                        // output shows which of the seven names apply.
                        if (mat.HasProperty(p))
                        {
                            Debug.Log("[ArmorInspector] PROPERTY: " + p);
                        }
                    }
                }
            }

            Debug.Log("[ArmorInspector] BITIS");
        }
    }
}
