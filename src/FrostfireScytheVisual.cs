/*
 * Gives the held quality-4 item with the same prefab name a recolored metallic look and a glowing
 * overlay, and removes both when the item is no longer held. A Player.Update postfix polls every
 * half second for the local player. It first restores every tracked renderer that is gone, hidden
 * or no longer matching. Then, if the right-hand item matches, it finds a glow material on another
 * prefab and decorates child renderers named Scythe or ScytheIron. ApplyVisual and RestoreVisual
 * share the Active map, which owns the per-renderer clones and overlay object and is the only
 * record used to undo them.
 */
using HarmonyLib;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering;

namespace WarriorGloryPlus
{
    public static class FrostfireScytheVisual
    {
        /// <summary>
        /// Holds one entry per decorated renderer. An entry exists only after ApplyVisual fully
        /// succeeded, which also makes ApplyVisual do nothing for renderers already present.
        /// </summary>
        private static readonly Dictionary<MeshRenderer, VisualData> Active = new Dictionary<MeshRenderer,VisualData>();
        /// <summary>
        /// An asset material taken from another prefab. It is only read and cloned here, never
        /// changed or destroyed.
        /// </summary>
        private static Material glowSource;
        /// <summary>
        /// A Time.time value; the polling postfix returns at once until it is reached, and each
        /// pass moves it 0.5 seconds ahead.
        /// </summary>
        private static float nextCheck;

        /// <summary>
        /// Everything needed to undo one renderer: the overlay object, its material, the renderer's
        /// original material array and the array installed in its place, which may hold clones.
        /// </summary>
        private class VisualData
        {
            public GameObject GlowObject;
            public Material GlowMaterial;
            public Material[] Originals;
            public Material[] Modified;
        }

        /// <summary>
        /// Finds and caches the glow material. It returns false while the scene or the source
        /// prefab is unavailable or the material name is not found, so the caller retries on the
        /// next poll. Once the material is found, later calls return true at once. If several
        /// renderers hold a material with that name, the last one scanned wins.
        /// </summary>
        private static bool PrepareMaterials()
        {
            if (glowSource != null) return true;
            if (ZNetScene.instance == null) return false;

            GameObject source = ZNetScene.instance.GetPrefab("THSwordSlayerLightning");
            if (source == null) return false;

            MeshRenderer[] renderers = source.GetComponentsInChildren<MeshRenderer>(true);

            foreach (MeshRenderer renderer in renderers)
            {
                foreach (Material material in renderer.sharedMaterials)
                {
                    if (material == null) continue;

                    if (material.name == "Niedhogg_LightningGlow_Mat")
                        glowSource = material;
                }
            }

            if (glowSource == null) return false;

            Debug.Log("[Slayer V4 Stable] Material ready: " + glowSource.name);
            Debug.Log("[Slayer V4 Stable] Shader: " + glowSource.shader.name);

            return true;
        }

        /// <summary>
        /// Reads the private m_rightItem field of Humanoid by reflection and checks for quality 4
        /// and the same prefab name as the damage module. A missing field, an empty hand or another
        /// item all give false.
        /// </summary>
        private static bool IsTarget(Player player)
        {
            FieldInfo right = AccessTools.Field(typeof(Humanoid), "m_rightItem");

            if (right == null) return false;

            ItemDrop.ItemData weapon = right.GetValue(player) as ItemDrop.ItemData;

            return weapon != null && weapon.m_quality == 4 && weapon.m_dropPrefab != null && weapon.m_dropPrefab.name == "ScytheHeavyFlametal_DO";
        }

        /// <summary>
        /// Uses a prefix match, so material names with suffixes appended still match.
        /// </summary>
        private static bool IsScytheMaterial(string name)
        {
            return name.StartsWith("ScytheThanatosDO") || name.StartsWith("ScytheFlametalDO");
        }

        /// <summary>
        /// Skips renderers that are already tracked or have no mesh. It then builds a copy of the
        /// material array in which each scythe material is replaced by a tinted clone. If nothing
        /// matched, it stops with no side effects. Otherwise it installs the array, adds an overlay
        /// child drawing the same mesh with a glow clone, and records all of it in Active.
        /// </summary>
        private static void ApplyVisual(MeshRenderer target)
        {
            if (Active.ContainsKey(target)) return;

            MeshFilter meshFilter = target.GetComponent<MeshFilter>();

            if (meshFilter == null || meshFilter.sharedMesh == null) return;

            Material[] originals = target.sharedMaterials;
            // Starts as a slot-by-slot copy of the originals. Only matching slots are swapped for
            // clones, so RestoreVisual can tell the clones apart by reference.
            Material[] modified = new Material[originals.Length];

            bool changed = false;

            for (int i = 0; i < originals.Length; i++)
            {
                Material original = originals[i];

                modified[i] = original;

                if (original == null) continue;
                if (!IsScytheMaterial(original.name)) continue;

                // Cloning leaves the shared asset material untouched, so every change below
                // affects only this renderer. Each property is set only if the shader has it,
                // because different shaders expose different property names.
                Material clone = new Material(original);

                Color dragonMetalColor = new Color(0.18f, 0.24f, 0.30f);

                if (clone.HasProperty("_Color"))
                    clone.SetColor("_Color", dragonMetalColor);

                if (clone.HasProperty("_BaseColor"))
                    clone.SetColor("_BaseColor", dragonMetalColor);

                if (clone.HasProperty("_Metallic"))
                    clone.SetFloat("_Metallic", 0.80f);

                if (clone.HasProperty("_Glossiness"))
                    clone.SetFloat("_Glossiness", 0.85f);

                if (clone.HasProperty("_Smoothness"))
                    clone.SetFloat("_Smoothness", 0.85f);

                if (clone.HasProperty("_EmissionColor"))
                {
                    // Emission is enabled only when the clone has an emission map that is neither
                    // missing nor Unity's default white texture. Otherwise the emission color is
                    // set to black and the keyword is disabled.
                    Texture emission = null;

                    if (clone.HasProperty("_EmissionMap"))
                        emission = clone.GetTexture("_EmissionMap");

                    if (emission != null && emission != Texture2D.whiteTexture)
                    {
                        clone.EnableKeyword("_EMISSION");
                        clone.SetColor("_EmissionColor", new Color(0f, 0.80f, 1.20f));
                    }
                    else
                    {
                        clone.SetColor("_EmissionColor", Color.black);
                        clone.DisableKeyword("_EMISSION");
                    }
                }

                modified[i] = clone;
                changed = true;
            }

            // No scythe material matched. It returns before any assignment or allocation, leaving
            // the renderer untracked so the next poll checks it again.
            if (!changed) return;

            target.sharedMaterials = modified;

            // Each renderer gets its own clone, owned by its Active entry and destroyed in
            // RestoreVisual. Vertex push, curl strength and scroll speed are zeroed, and curl size
            // is set, wherever the shader has those properties.
            Material glowMaterial = new Material(glowSource);
            glowMaterial.name = "WGP_Slayer_Energy_V4_Stable";

            if (glowMaterial.HasProperty("_VertPush"))
                glowMaterial.SetFloat("_VertPush", 0f);

            if (glowMaterial.HasProperty("_CurlStrength"))
                glowMaterial.SetFloat("_CurlStrength", 0f);

            if (glowMaterial.HasProperty("_CurlSize"))
                glowMaterial.SetFloat("_CurlSize", 1.5f);

            if (glowMaterial.HasProperty("_ScrollSpeed"))
                glowMaterial.SetFloat("_ScrollSpeed", 0f);

            if (glowMaterial.HasProperty("_Color"))
                glowMaterial.SetColor("_Color", new Color(0.1425f, 1.8750f, 3.0425f, 1f));

            // The overlay is a child with zero offset and identity rotation, scaled by 1.003 so
            // its surface sits just outside the original mesh. It takes the parent's layer and
            // moves with the parent's transform.
            GameObject glowObject = new GameObject("WGP_Slayer_Glow_V4");

            glowObject.layer = target.gameObject.layer;
            glowObject.transform.SetParent(
                target.transform,
                false
            );

            glowObject.transform.localPosition = Vector3.zero;
            glowObject.transform.localRotation = Quaternion.identity;
            glowObject.transform.localScale = Vector3.one * 1.003f;

            MeshFilter glowMeshFilter = glowObject.AddComponent<MeshFilter>();

            glowMeshFilter.sharedMesh = meshFilter.sharedMesh;

            MeshRenderer glowRenderer = glowObject.AddComponent<MeshRenderer>();

            // There is one slot per submesh, all holding the same glow material, so every part of
            // the mesh is covered by the overlay.
            int submeshCount = meshFilter.sharedMesh.subMeshCount;
            Material[] glowMaterials = new Material[submeshCount];

            for (int i = 0; i < submeshCount; i++)
                glowMaterials[i] = glowMaterial;

            glowRenderer.sharedMaterials = glowMaterials;

            // The overlay neither casts nor receives shadows.
            glowRenderer.shadowCastingMode = ShadowCastingMode.Off;
            glowRenderer.receiveShadows = false;

            Active[target] = new VisualData
            {
                GlowObject = glowObject,
                GlowMaterial = glowMaterial,
                Originals = originals,
                Modified = modified
            };

            Debug.Log("[Slayer V4 Stable] Applied: " + target.name);
            Debug.Log("[Slayer V4 Stable] World Scale: " + glowObject.transform.lossyScale);
            Debug.Log("[Slayer V4 Stable] Overlay Scale: " + glowObject.transform.localScale);

            if (glowMaterial.HasProperty("_VertPush"))
                Debug.Log("[Slayer V4 Stable] VertPush: " + glowMaterial.GetFloat("_VertPush"));

            if (glowMaterial.HasProperty("_CurlStrength"))
                Debug.Log("[Slayer V4 Stable] CurlStrength: " + glowMaterial.GetFloat("_CurlStrength"));

            if (glowMaterial.HasProperty("_ScrollSpeed"))
                Debug.Log("[Slayer V4 Stable] ScrollSpeed: " + glowMaterial.GetFloat("_ScrollSpeed"));

            if (glowMaterial.HasProperty("_Color"))
                Debug.Log("[Slayer V4 Stable] Color: " + glowMaterial.GetColor("_Color"));
        }

        /// <summary>
        /// Undoes ApplyVisual for one tracked renderer and ignores untracked ones. It restores the
        /// original material array if the renderer still exists, then destroys the overlay and the
        /// glow clone. It also destroys every Modified slot that differs by reference from
        /// Originals, then removes the entry. A destroyed renderer skips only the material restore;
        /// its clones are still destroyed and its entry removed.
        /// </summary>
        private static void RestoreVisual(MeshRenderer target)
        {
            if (!Active.TryGetValue(target, out VisualData data)) return;

            if (target != null)
                target.sharedMaterials = data.Originals;

            if (data.GlowObject != null)
            {
                // Deactivated first so it stops drawing at once, because Object.Destroy only takes
                // effect at the end of the frame.
                data.GlowObject.SetActive(false);
                Object.Destroy(data.GlowObject);
            }

            if (data.GlowMaterial != null)
                Object.Destroy(data.GlowMaterial);

            for (int i = 0; i < data.Modified.Length; i++)
            {
                if (data.Modified[i] != null && data.Modified[i] != data.Originals[i])
                    Object.Destroy(data.Modified[i]);
            }

            Active.Remove(target);
        }

        [HarmonyPatch(typeof(Player), "Update")]
        public static class VisualPatch
        {
            public static void Postfix(Player __instance)
            {
                if (__instance == null) return;
                if (__instance != Player.m_localPlayer) return;
                if (Time.time < nextCheck) return;

                nextCheck = Time.time + 0.5f;

                bool target = IsTarget(__instance);

                // Iterates over a copy of the keys because RestoreVisual removes entries, and
                // changing a Dictionary while enumerating it throws.
                foreach (MeshRenderer renderer in new List<MeshRenderer>(Active.Keys))
                {
                    // An entry is undone when its renderer is destroyed, disabled or inactive, or
                    // when the target item is no longer held.
                    if (renderer == null || !target || !renderer.enabled || !renderer.gameObject.activeInHierarchy)
                        RestoreVisual(renderer);
                }

                if (!target) return;
                if (!PrepareMaterials()) return;

                // Inactive children are included, but the name and state checks below skip
                // anything not currently shown. ApplyVisual also ignores renderers that are
                // already tracked.
                MeshRenderer[] renderers = __instance.GetComponentsInChildren<MeshRenderer>(true);

                foreach (MeshRenderer renderer in renderers)
                {
                    if (renderer.name != "Scythe" && renderer.name != "ScytheIron") continue;
                    if (!renderer.enabled || !renderer.gameObject.activeInHierarchy) continue;

                    ApplyVisual(renderer);
                }
            }
        }
    }
}
