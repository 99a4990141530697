/*
 * Writes the render and particle setup of two weapon prefabs to the Unity log, once per game
 * session. The Player.Update postfix waits until the local player and ZNetScene exist and both
 * prefabs can be found, then calls InspectPrefab on each. InspectPrefab walks renderers and
 * particle systems and passes each material to InspectMaterial, while GetPath labels every object
 * with its full hierarchy path. Every line carries the same tag so it can be filtered from the
 * log.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering;

namespace WarriorGloryPlus
{
    [HarmonyPatch(typeof(Player), "Update")]
    public static class SlayerLightningInspector
    {
        /// <summary>
        /// Static, so it survives scene changes; once set, the dump never runs again in this
        /// process.
        /// </summary>
        private static bool inspected = false;

        [HarmonyPostfix]
        public static void Postfix(Player __instance)
        {
            // Checked first, so after the dump every later frame returns at once.
            if (inspected)
                return;

            if (__instance == null)
                return;

            if (__instance != Player.m_localPlayer)
                return;

            if (ZNetScene.instance == null)
                return;

            GameObject slayer =
                ZNetScene.instance.GetPrefab("THSwordSlayerLightning");

            GameObject scythe =
                ZNetScene.instance.GetPrefab("ScytheHeavyFlametal_DO");

            // If either prefab is not registered yet, the method returns without setting the flag
            // and tries again next frame.
            if (slayer == null)
                return;

            if (scythe == null)
                return;

            // Set before logging starts, so even if an inspection throws partway, it is not
            // repeated every frame.
            inspected = true;

            Debug.Log("[Slayer V2] ===== START =====");

            InspectPrefab(slayer);
            InspectPrefab(scythe);

            Debug.Log("[Slayer V2] ===== COMPLETE =====");
        }

        private static void InspectPrefab(
            GameObject prefab)
        {
            Debug.Log(
                "[Slayer V2] PREFAB: " + prefab.name
            );

            // Passing true also includes renderers on inactive children.
            Renderer[] renderers =
                prefab.GetComponentsInChildren<Renderer>(true);

            foreach (Renderer renderer in renderers)
            {
                Transform tr =
                    renderer.transform;

                Debug.Log(
                    "[Slayer V2] OBJECT: " +
                    GetPath(tr)
                );

                Debug.Log(
                    "[Slayer V2] Renderer: " +
                    renderer.GetType().Name
                );

                Debug.Log(
                    "[Slayer V2] Enabled: " +
                    renderer.enabled
                );

                Debug.Log(
                    "[Slayer V2] Local Position: " +
                    tr.localPosition
                );

                Debug.Log(
                    "[Slayer V2] Local Rotation: " +
                    tr.localEulerAngles
                );

                Debug.Log(
                    "[Slayer V2] Local Scale: " +
                    tr.localScale
                );

                Debug.Log(
                    "[Slayer V2] World Scale: " +
                    tr.lossyScale
                );

                Debug.Log(
                    "[Slayer V2] Renderer Bounds: " +
                    renderer.bounds
                );

                // Only renderers with a MeshFilter report mesh data. A renderer without one, such
                // as a SkinnedMeshRenderer, goes straight to its materials.
                MeshFilter mf =
                    renderer.GetComponent<MeshFilter>();

                if (mf != null &&
                    mf.sharedMesh != null)
                {
                    Mesh mesh =
                        mf.sharedMesh;

                    Debug.Log(
                        "[Slayer V2] Mesh: " +
                        mesh.name
                    );

                    Debug.Log(
                        "[Slayer V2] Mesh Bounds: " +
                        mesh.bounds
                    );

                    Debug.Log(
                        "[Slayer V2] Vertex Count: " +
                        mesh.vertexCount
                    );

                    Debug.Log(
                        "[Slayer V2] SubMesh Count: " +
                        mesh.subMeshCount
                    );

                    Debug.Log(
                        "[Slayer V2] Readable: " +
                        mesh.isReadable
                    );

                    // Logs each vertex stream of the mesh, one line per attribute, in the order
                    // the mesh stores them.
                    for (
                        int v = 0;
                        v < mesh.vertexAttributeCount;
                        v++
                    )
                    {
                        VertexAttributeDescriptor attr =
                            mesh.GetVertexAttribute(v);

                        Debug.Log(
                            "[Slayer V2] Vertex Attribute: " +
                            attr.attribute +
                            " | Format: " +
                            attr.format +
                            " | Dimension: " +
                            attr.dimension
                        );
                    }
                }

                // sharedMaterials reads the prefab's material assets without creating per-renderer
                // copies, as renderer.materials would.
                Material[] materials =
                    renderer.sharedMaterials;

                foreach (Material mat in materials)
                {
                    // Empty material slots are skipped.
                    if (mat == null)
                        continue;

                    InspectMaterial(mat);
                }

                // A fresh block filled by GetPropertyBlock shows whether any per-renderer
                // overrides sit on top of the materials.
                MaterialPropertyBlock block =
                    new MaterialPropertyBlock();

                renderer.GetPropertyBlock(block);

                Debug.Log(
                    "[Slayer V2] PropertyBlock Empty: " +
                    block.isEmpty
                );
            }

            ParticleSystem[] particles =
                prefab.GetComponentsInChildren<ParticleSystem>(true);

            // Logs only the settings that decide how size and position follow the hierarchy: world
            // scale, simulation space, scaling mode and emitter shape.
            foreach (ParticleSystem ps in particles)
            {
                var main = ps.main;
                var shape = ps.shape;

                Debug.Log(
                    "[Slayer V2] PARTICLE: " +
                    GetPath(ps.transform)
                );

                Debug.Log(
                    "[Slayer V2] Particle Scale: " +
                    ps.transform.lossyScale
                );

                Debug.Log(
                    "[Slayer V2] Simulation Space: " +
                    main.simulationSpace
                );

                Debug.Log(
                    "[Slayer V2] Scaling Mode: " +
                    main.scalingMode
                );

                Debug.Log(
                    "[Slayer V2] Shape Type: " +
                    shape.shapeType
                );

                Debug.Log(
                    "[Slayer V2] Shape Radius: " +
                    shape.radius
                );
            }
        }

        /// <summary>
        /// Logs a material's shader, then every shader property the material has, with its current
        /// value read through the getter that fits the property type.
        /// </summary>
        private static void InspectMaterial(
            Material mat)
        {
            Shader shader =
                mat.shader;

            // Without a shader there is no property list to walk, so nothing is logged for this
            // material, not even its name.
            if (shader == null)
                return;

            Debug.Log(
                "[Slayer V2] MATERIAL: " +
                mat.name
            );

            Debug.Log(
                "[Slayer V2] Shader: " +
                shader.name
            );

            Debug.Log(
                "[Slayer V2] Render Queue: " +
                mat.renderQueue
            );

            Debug.Log(
                "[Slayer V2] Keywords: " +
                string.Join(", ",
                    mat.shaderKeywords)
            );

            int count =
                shader.GetPropertyCount();

            for (int i = 0; i < count; i++)
            {
                string name =
                    shader.GetPropertyName(i);

                ShaderPropertyType type =
                    shader.GetPropertyType(i);

                // Skips properties the shader declares but the material does not report.
                if (!mat.HasProperty(name))
                    continue;

                // Property types the switch does not handle are logged with an empty value.
                string value = "";

                switch (type)
                {
                    case ShaderPropertyType.Color:
                        value = mat.GetColor(name).ToString();
                        break;

                    case ShaderPropertyType.Vector:
                        value = mat.GetVector(name).ToString();
                        break;

                    // Range properties are stored as floats, so both types share GetFloat.
                    case ShaderPropertyType.Float:
                    case ShaderPropertyType.Range:
                        value = mat.GetFloat(name).ToString();
                        break;

                    case ShaderPropertyType.Int:
                        value = mat.GetInt(name).ToString();
                        break;

                    case ShaderPropertyType.Texture:

                        Texture tex =
                            mat.GetTexture(name);

                        // A missing texture shows as NULL. Tiling and offset are appended either
                        // way, since they belong to the material slot rather than the texture.
                        value =
                            tex != null
                                ? tex.name +
                                  " | Size: " +
                                  tex.width + "x" + tex.height
                                : "NULL";

                        value +=
                            " | Tiling: " +
                            mat.GetTextureScale(name) +
                            " | Offset: " +
                            mat.GetTextureOffset(name);

                        break;
                }

                Debug.Log(
                    "[Slayer V2] PROPERTY: " +
                    name +
                    " | Type: " + type +
                    " | Value: " + value
                );
            }
        }

        /// <summary>
        /// Builds a root-first path by prepending each parent's name: a child "Blade" under
        /// "attach" under root "Sword" gives "Sword/attach/Blade".
        /// </summary>
        private static string GetPath(
            Transform tr)
        {
            string path = tr.name;

            while (tr.parent != null)
            {
                tr = tr.parent;
                path = tr.name + "/" + path;
            }

            return path;
        }
    }
}
