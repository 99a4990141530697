/*
 * Once per process, after the network scene has loaded its prefab list, logs every prefab whose
 * lowercase name contains one of five substrings and that carries at least one ParticleSystem,
 * dumping each system's main, shape, emission and renderer settings and its materials' shader
 * properties. The private m_prefabs list is read by reflection; until it is reachable and
 * non-empty the Postfix returns and tries again next frame.
 */
using HarmonyLib;
using System.Reflection;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace WarriorGloryPlus
{
    [HarmonyPatch(typeof(Player), "Update")]
    public static class FireInspector
    {
        /// <summary>
        /// Static and never reset, so the dump happens only once per game process.
        /// </summary>
        private static bool inspected = false;

        public static void Postfix(Player __instance)
        {
            // Only the local player's Update triggers the dump.
            if (__instance != Player.m_localPlayer)
                return;

            if (inspected)
                return;

            if (ZNetScene.instance == null)
                return;

            // AccessTools.Field finds the field regardless of access level and returns null if no
            // such field exists, in which case the dump never runs.
            FieldInfo prefabsField =
                AccessTools.Field(
                    typeof(ZNetScene),
                    "m_prefabs"
                );

            if (prefabsField == null)
                return;

            // as yields null if the field holds some other type, which is handled like an empty
            // list.
            List<GameObject> prefabs =
                prefabsField.GetValue(ZNetScene.instance)
                as List<GameObject>;

            if (prefabs == null || prefabs.Count == 0)
                return;

            // The flag is set only after the list is confirmed, so frames before the scene loads
            // don't use up the single dump.
            inspected = true;

            Debug.Log("[FrostfireInspector] BASLANGIC");

            int found = 0;

            foreach (GameObject prefab in prefabs)
            {
                if (prefab == null)
                    continue;

                string n = prefab.name.ToLowerInvariant();

                // Any one substring is enough; a name is skipped only when it contains none of
                // them.
                if (!n.Contains("frost") &&
                    !n.Contains("ice") &&
                    !n.Contains("greatsword") &&
                    !n.Contains("sword") &&
                    !n.Contains("flame"))
                {
                    continue;
                }

                // Includes particle systems on inactive children; prefabs without any are skipped
                // and not counted.
                ParticleSystem[] systems =
                    prefab.GetComponentsInChildren<ParticleSystem>(true);

                if (systems.Length == 0)
                    continue;

                // found counts matching prefabs, not particle systems.
                found++;

                Debug.Log("[FrostfireInspector] PREFAB: " + prefab.name);

                foreach (ParticleSystem ps in systems)
                {
                    InspectParticle(ps);
                }
            }

            Debug.Log(
                "[FrostfireInspector] Bulunan: " +
                found
            );

            Debug.Log("[FrostfireInspector] BITIS");
        }

        /// <summary>
        /// Logs one particle system: its hierarchy path, active state, world scale, main-module
        /// timing and size, shape, emission rate, which optional modules are on, then renderer
        /// settings, active vertex streams and every property of each material's shader.
        /// </summary>
        private static void InspectParticle(ParticleSystem ps)
        {
            Debug.Log(
                "[FrostfireInspector] EFEKT: " +
                GetPath(ps.transform)
            );

            // activeSelf reflects only this object's own flag, not whether a parent is inactive.
            Debug.Log(
                "Active: " +
                ps.gameObject.activeSelf
            );

            Debug.Log(
                "Scale: " +
                ps.transform.lossyScale
            );

            ParticleSystem.MainModule main = ps.main;

            Debug.Log(
                "Loop: " +
                main.loop
            );

            Debug.Log(
                "Duration: " +
                main.duration
            );

            // constantMax is the constant for a single-value setting and the upper bound for two
            // constants; curve-based settings are not fully reflected.
            Debug.Log(
                "Lifetime: " +
                main.startLifetime.constantMax
            );

            Debug.Log(
                "Size: " +
                main.startSize.constantMax
            );

            Debug.Log(
                "Speed: " +
                main.startSpeed.constantMax
            );

            Debug.Log(
                "Simulation: " +
                main.simulationSpace
            );

            Debug.Log(
                "Scaling: " +
                main.scalingMode
            );

            ParticleSystem.ShapeModule shape =
                ps.shape;

            Debug.Log(
                "Shape: " +
                shape.shapeType
            );

            Debug.Log(
                "Radius: " +
                shape.radius
            );

            Debug.Log(
                "Emission: " +
                ps.emission.rateOverTime.constantMax
            );

            Debug.Log(
                "Noise: " +
                ps.noise.enabled
            );

            Debug.Log(
                "Trails: " +
                ps.trails.enabled
            );

            Debug.Log(
                "CustomData: " +
                ps.customData.enabled
            );

            ParticleSystem.TextureSheetAnimationModule tex =
                ps.textureSheetAnimation;

            Debug.Log(
                "TextureAnimation: " +
                tex.enabled
            );

            // Tile counts are logged even when texture sheet animation is off.
            Debug.Log(
                "Tiles: " +
                tex.numTilesX +
                "x" +
                tex.numTilesY
            );

            ParticleSystemRenderer renderer =
                ps.GetComponent<ParticleSystemRenderer>();

            // Without a renderer the remaining renderer and material details are skipped.
            if (renderer == null)
                return;

            Debug.Log(
                "RendererEnabled: " +
                renderer.enabled
            );

            Debug.Log(
                "RenderMode: " +
                renderer.renderMode
            );

            Debug.Log(
                "LengthScale: " +
                renderer.lengthScale
            );

            Debug.Log(
                "VelocityScale: " +
                renderer.velocityScale
            );

            List<ParticleSystemVertexStream> streams =
                new List<ParticleSystemVertexStream>();

            // GetActiveVertexStreams fills the list passed in with the streams the renderer sends
            // to its shader.
            renderer.GetActiveVertexStreams(streams);

            foreach (ParticleSystemVertexStream stream in streams)
            {
                Debug.Log(
                    "VertexStream: " +
                    stream
                );
            }

            foreach (Material mat in renderer.sharedMaterials)
            {
                if (mat == null)
                    continue;

                Debug.Log(
                    "[FrostfireInspector] MATERIAL: " +
                    mat.name
                );

                Shader shader = mat.shader;

                if (shader == null)
                    continue;

                Debug.Log(
                    "[FrostfireInspector] SHADER: " +
                    shader.name
                );

                // Walks every property the shader declares; all names are logged, textures add the
                // assigned texture's name and size, colors add the material's value, other types
                // only the name.
                int count = shader.GetPropertyCount();

                for (int i = 0; i < count; i++)
                {
                    string propertyName =
                        shader.GetPropertyName(i);

                    ShaderPropertyType propertyType =
                        shader.GetPropertyType(i);

                    Debug.Log(
                        "PROPERTY: " +
                        propertyName
                    );

                    if (propertyType ==
                        ShaderPropertyType.Texture)
                    {
                        // Unassigned texture slots return null and are logged by name only.
                        Texture texture =
                            mat.GetTexture(propertyName);

                        if (texture != null)
                        {
                            Debug.Log(
                                "TEXTURE: " +
                                texture.name +
                                " | " +
                                texture.width +
                                "x" +
                                texture.height
                            );
                        }
                    }

                    if (propertyType ==
                        ShaderPropertyType.Color)
                    {
                        Debug.Log(
                            "COLOR: " +
                            mat.GetColor(propertyName)
                        );
                    }
                }
            }
        }

        /// <summary>
        /// Builds a slash-separated path by walking parents up to the root and prepending each
        /// name; an effect under Root/Fx gives "Root/Fx/Effect".
        /// </summary>
        private static string GetPath(Transform target)
        {
            string path = target.name;

            while (target.parent != null)
            {
                target = target.parent;
                path = target.name + "/" + path;
            }

            return path;
        }
    }
}
