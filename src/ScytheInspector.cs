/*
 * Logs a short summary of one scythe prefab, once per session. The summary covers its renderers
 * and materials, their shaders, which of a fixed list of property names each material has, its
 * particle systems, and every transform with its local position and scale. The Player.Update
 * postfix waits until the local player exists and ZNetScene can return the prefab, then sets the
 * flag and logs everything in one pass.
 */
using HarmonyLib;
using UnityEngine;

namespace WarriorGloryPlus
{
    public static class ScytheInspector
    {
        private const string PrefabName = "ScytheHeavyFlametal_DO";

        /// <summary>
        /// Static and never reset, so the dump runs at most once per process.
        /// </summary>
        private static bool inspected = false;

        [HarmonyPatch(typeof(Player), "Update")]
        public static class InspectorPatch
        {
            public static void Postfix(Player __instance)
            {
                if (inspected)
                {
                    return;
                }

                if (__instance != Player.m_localPlayer)
                {
                    return;
                }

                if (ZNetScene.instance == null)
                {
                    return;
                }

                GameObject prefab = ZNetScene.instance.GetPrefab(PrefabName);

                // An unregistered prefab leaves the flag unset, so the lookup repeats every frame
                // until it succeeds.
                if (prefab == null)
                {
                    return;
                }

                // Set before logging, so an exception during the dump does not cause retries.
                inspected = true;

                Debug.Log("[ScytheInspector] START");

                Renderer[] renderers = prefab.GetComponentsInChildren<Renderer>(true);

                Debug.Log("[ScytheInspector] Renderer count: " + renderers.Length);

                foreach (Renderer renderer in renderers)
                {
                    Debug.Log("[ScytheInspector] Object: " + renderer.gameObject.name);
                    Debug.Log("[ScytheInspector] Renderer: " + renderer.GetType().Name);

                    Material[] materials = renderer.sharedMaterials;

                    foreach (Material mat in materials)
                    {
                        if (mat == null)
                        {
                            continue;
                        }

                        Debug.Log("[ScytheInspector] Material: " + mat.name);

                        if (mat.shader != null)
                        {
                            Debug.Log("[ScytheInspector] Shader: " + mat.shader.name);
                        }

                        // Only the presence of these names is logged, not their values; names the
                        // material lacks produce no line.
                        string[] props = new string[]
                        {
                            "_Color",
                            "_BaseColor",
                            "_EmissionColor",
                            "_EmissionMap",
                            "_MainTex",
                            "_Metallic",
                            "_Glossiness",
                            "_Smoothness",
                            "_BumpMap"
                        };

                        foreach (string p in props)
                        {
                            if (mat.HasProperty(p))
                            {
                                Debug.Log("[ScytheInspector] Property: " + p);
                            }
                        }
                    }
                }

                ParticleSystem[] particles = prefab.GetComponentsInChildren<ParticleSystem>(true);

                Debug.Log("[ScytheInspector] Particle count: " + particles.Length);

                foreach (ParticleSystem ps in particles)
                {
                    Debug.Log("[ScytheInspector] Particle: " + ps.gameObject.name);
                }

                // Includes the prefab root itself as well as inactive children.
                Transform[] children = prefab.GetComponentsInChildren<Transform>(true);

                foreach (Transform tr in children)
                {
                    Debug.Log(
                        "[ScytheInspector] Child: "
                        + tr.name
                        + " | Position: "
                        + tr.localPosition.ToString()
                        + " | Scale: "
                        + tr.localScale.ToString()
                    );
                }

                Debug.Log("[ScytheInspector] END");
            }
        }
    }
}
