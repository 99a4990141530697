/*
 * Makes the armor set glow while the local player wears it. Once a second ScanArmor records a
 * GlowPart per matching material slot, and every frame Postfix writes a pulsing emission color
 * into those slots through MaterialPropertyBlocks; a scan that finds the chest bone also builds a
 * particle flame with a generated texture. All state is static, and Restore writes saved blocks
 * back, empties the list and destroys the flame whenever the set comes off or the local player
 * object changes.
 */
using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;

namespace WarriorGloryPlus
{
    [HarmonyPatch(typeof(Player), "Update")]
    public static class ArmorGlow
    {
        /// <summary>
        /// One glowing material slot: a renderer, the slot's index in sharedMaterials, and the
        /// color and strength picked from the mesh name.
        /// </summary>
        private class GlowPart
        {
            public Renderer renderer;
            public int index;

            public Color color;
            public float intensity;

            /// <summary>
            /// original holds the slot's block as read before any glow, for Restore; animated
            /// starts as the same copy and has its emission overwritten every frame.
            /// </summary>
            public MaterialPropertyBlock original;
            public MaterialPropertyBlock animated;
        }

        private static readonly int EmissionID =
            Shader.PropertyToID("_EmissionColor");

        private static readonly List<GlowPart> parts =
            new List<GlowPart>();

        /// <summary>
        /// Time.time of the next allowed scan; 0 forces a scan on the next frame the set is worn.
        /// </summary>
        private static float nextScan = 0f;

        private static Player currentPlayer;

        private static GameObject chestFlame;
        private static Material flameMaterial;
        private static Texture2D flameTexture;

        public static void Postfix(Player __instance)
        {
            if (__instance != Player.m_localPlayer)
                return;

            // A different local player object means the tracked parts belong to another hierarchy,
            // so they are restored and a scan is forced.
            if (currentPlayer != __instance)
            {
                Restore();
                currentPlayer = __instance;
                nextScan = 0f;
            }

            // Runs every frame while the set is off; after the first call the list is empty and
            // the flame null, so it does nothing more.
            if (!SetAura.HasFullSet(__instance))
            {
                Restore();
                nextScan = 0f;
                return;
            }

            // Scanning walks the whole hierarchy, so it runs at most once per second; newly
            // equipped pieces start glowing within that second.
            if (Time.time >= nextScan)
            {
                nextScan = Time.time + 1f;
                ScanArmor(__instance);

                // If the Spine2 bone or the shader is missing, chestFlame stays null and creation
                // repeats at the next scan.
                if (chestFlame == null)
                {
                    CreateChestFlame(__instance);
                }
            }

            // Sine of 2·time gives a period of π seconds and a pulse between 0.75 and 1.25; the
            // helmet color (0.55, 0.04, 1) at intensity 6 and peak pulse 1.25 becomes emission
            // (4.125, 0.3, 7.5).
            float pulse =
                1f + (Mathf.Sin(Time.time * 2f) * 0.25f);

            foreach (GlowPart part in parts)
            {
                // Renderers destroyed since the last scan compare equal to null in Unity and are
                // skipped until the next scan removes them.
                if (part.renderer == null)
                    continue;

                part.animated.SetColor(
                    EmissionID,
                    part.color * part.intensity * pulse
                );

                part.renderer.SetPropertyBlock(
                    part.animated,
                    part.index
                );
            }
        }

        /// <summary>
        /// The mesh name prefix picks color and intensity; then each slot that passes the material
        /// name and _EmissionColor checks, and is not yet tracked, becomes a new GlowPart.
        /// </summary>
        private static void ScanArmor(Player player)
        {
            SkinnedMeshRenderer[] renderers =
                player.GetComponentsInChildren<SkinnedMeshRenderer>(true);

            foreach (SkinnedMeshRenderer smr in renderers)
            {
                string mesh = smr.name;

                Color color;
                float intensity;

                // Prefixes are tested in order and the first match wins; x_Ruki, z_Pants and
                // z_Boots share one color and strength.
                if (mesh.StartsWith("y_Helmet"))
                {
                    color = new Color(0.55f, 0.04f, 1f);
                    intensity = 6f;
                }
                else if (mesh.StartsWith("x_Chest"))
                {
                    color = new Color(0.02f, 0.85f, 1f);
                    intensity = 7f;
                }
                else if (mesh.StartsWith("x_Ruki"))
                {
                    color = new Color(0.02f, 0.30f, 1f);
                    intensity = 5.5f;
                }
                else if (mesh.StartsWith("x_Plechi"))
                {
                    color = new Color(0.04f, 0.15f, 1f);
                    intensity = 4.0f;
                }
                else if (mesh.StartsWith("z_Pants") ||
                         mesh.StartsWith("z_Boots"))
                {
                    color = new Color(0.02f, 0.30f, 1f);
                    intensity = 5.5f;
                }
                else
                {
                    continue;
                }

                Material[] mats = smr.sharedMaterials;

                for (int i = 0; i < mats.Length; i++)
                {
                    Material mat = mats[i];

                    if (mat == null)
                        continue;

                    // Only materials whose name has this prefix are lit; others on the same mesh
                    // are left alone.
                    if (!mat.name.StartsWith("CharredWarlord_DO"))
                        continue;

                    if (!mat.HasProperty(EmissionID))
                        continue;

                    // Linear search keeps the once-a-second rescan from adding the same renderer
                    // and slot twice.
                    bool exists = false;

                    foreach (GlowPart p in parts)
                    {
                        if (p.renderer == smr && p.index == i)
                        {
                            exists = true;
                            break;
                        }
                    }

                    if (exists)
                        continue;

                    GlowPart glow = new GlowPart();

                    glow.renderer = smr;
                    glow.index = i;
                    glow.color = color;
                    glow.intensity = intensity;

                    glow.original =
                        new MaterialPropertyBlock();

                    glow.animated =
                        new MaterialPropertyBlock();

                    // This slot isn't tracked yet, so no glow has been written to it and original
                    // captures its unglowed state.
                    smr.GetPropertyBlock(
                        glow.original,
                        i
                    );

                    smr.GetPropertyBlock(
                        glow.animated,
                        i
                    );

                    parts.Add(glow);
                }
            }

            parts.RemoveAll(p => p.renderer == null);
        }

        /// <summary>
        /// Builds the flame under the first Transform named Spine2: an inactive object placed in
        /// front of the bone, given a looping ParticleSystem, then activated and played.
        /// </summary>
        private static void CreateChestFlame(Player player)
        {
            Transform spine = null;

            Transform[] transforms =
                player.GetComponentsInChildren<Transform>(true);

            foreach (Transform t in transforms)
            {
                if (t.name == "Spine2")
                {
                    spine = t;
                    break;
                }
            }

            if (spine == null)
                return;

            Shader shader =
                Shader.Find("Sprites/Default");

            if (shader == null)
                return;

            chestFlame =
                new GameObject("WGP_ChestFlame");

            chestFlame.SetActive(false);

            chestFlame.transform.SetParent(
                spine,
                false
            );

            // The point 0.18 units ahead of the spine along the player's facing is turned into
            // spine-local coordinates, so the flame keeps that offset as the bone moves.
            Vector3 worldOffset =
                spine.position +
                (player.transform.forward * 0.18f);

            chestFlame.transform.localPosition =
                spine.InverseTransformPoint(worldOffset);

            chestFlame.transform.rotation =
                player.transform.rotation;

            chestFlame.transform.localScale =
                Vector3.one;

            ParticleSystem ps =
                chestFlame.AddComponent<ParticleSystem>();

            ParticleSystem.MainModule main =
                ps.main;

            main.loop = true;
            main.duration = 2f;

            main.startLifetime =
                new ParticleSystem.MinMaxCurve(
                    0.25f,
                    0.5f
                );

            main.startSpeed =
                new ParticleSystem.MinMaxCurve(
                    0.10f,
                    0.25f
                );

            main.startSize =
                new ParticleSystem.MinMaxCurve(
                    0.06f,
                    0.13f
                );

            main.startColor =
                new ParticleSystem.MinMaxGradient(
                    new Color(0.05f, 0.45f, 1f, 1f),
                    new Color(0.30f, 1.00f, 1.00f, 1f)
                );

            // Local simulation carries live particles along with the chest instead of leaving them
            // behind in world space.
            main.simulationSpace =
                ParticleSystemSimulationSpace.Local;

            main.scalingMode =
                ParticleSystemScalingMode.Local;

            // At 45 particles per second and at most 0.5 s lifetime, about 23 are alive at once,
            // well under this cap.
            main.maxParticles = 80;

            main.gravityModifier =
                0f;

            main.playOnAwake = false;

            ParticleSystem.EmissionModule emission =
                ps.emission;

            emission.rateOverTime =
                new ParticleSystem.MinMaxCurve(
                    45f
                );

            ParticleSystem.ShapeModule shape =
                ps.shape;

            shape.enabled = true;
            shape.shapeType =
                ParticleSystemShapeType.Sphere;

            shape.radius = 0.045f;

            ParticleSystem.VelocityOverLifetimeModule velocity =
                ps.velocityOverLifetime;

            velocity.enabled = true;
            velocity.space =
                ParticleSystemSimulationSpace.Local;

            velocity.x =
                new ParticleSystem.MinMaxCurve(
                    -0.04f,
                    0.04f
                );

            velocity.y =
                new ParticleSystem.MinMaxCurve(
                    0.35f,
                    0.65f
                );

            velocity.z =
                new ParticleSystem.MinMaxCurve(
                    -0.03f,
                    0.03f
                );

            ParticleSystem.SizeOverLifetimeModule size =
                ps.sizeOverLifetime;

            size.enabled = true;

            // Multiplier over normalized lifetime: 0.45 at birth, 1.0 at a quarter, 0 at death; a
            // particle with start size 0.1 is drawn at 0.045, then 0.1, then vanishes.
            AnimationCurve curve =
                new AnimationCurve(
                    new Keyframe(0f, 0.45f),
                    new Keyframe(0.25f, 1.0f),
                    new Keyframe(1f, 0f)
                );

            size.size =
                new ParticleSystem.MinMaxCurve(
                    1f,
                    curve
                );

            ParticleSystem.ColorOverLifetimeModule color =
                ps.colorOverLifetime;

            color.enabled = true;

            Gradient gradient =
                new Gradient();

            // Alpha rises from 0 to full by 15% of life, is 0.7 at half and 0 at death, so
            // particles fade in and out while shifting from pale cyan to deep blue.
            gradient.SetKeys(
                new GradientColorKey[]
                {
                    new GradientColorKey(
                        new Color(
                            0.65f,
                            1.00f,
                            1.00f
                        ),
                        0f
                    ),

                    new GradientColorKey(
                        new Color(
                            0.05f,
                            0.65f,
                            1.00f
                        ),
                        0.4f
                    ),

                    new GradientColorKey(
                        new Color(
                            0.02f,
                            0.10f,
                            1.00f
                        ),
                        1f
                    )
                },

                new GradientAlphaKey[]
                {
                    new GradientAlphaKey(
                        0f,
                        0f
                    ),

                    new GradientAlphaKey(
                        1f,
                        0.15f
                    ),

                    new GradientAlphaKey(
                        0.7f,
                        0.5f
                    ),

                    new GradientAlphaKey(
                        0f,
                        1f
                    )
                }
            );

            color.color =
                new ParticleSystem.MinMaxGradient(
                    gradient
                );

            ParticleSystem.NoiseModule noise =
                ps.noise;

            noise.enabled = true;

            noise.strength =
                new ParticleSystem.MinMaxCurve(
                    0.08f
                );

            noise.frequency =
                1.5f;

            noise.scrollSpeed =
                new ParticleSystem.MinMaxCurve(
                    0.6f
                );

            // Texture and material are made once and reused by every later flame, since Restore
            // destroys only the GameObject.
            if (flameTexture == null)
            {
                flameTexture = CreateFlameTexture();
            }

            if (flameMaterial == null)
            {
                flameMaterial =
                    new Material(shader);

                flameMaterial.mainTexture =
                    flameTexture;
            }

            ParticleSystemRenderer renderer =
                chestFlame.GetComponent<ParticleSystemRenderer>();

            renderer.sharedMaterial =
                flameMaterial;

            renderer.renderMode =
                ParticleSystemRenderMode.Stretch;

            renderer.lengthScale = 2.2f;
            renderer.velocityScale = 0.15f;

            chestFlame.SetActive(true);

            ps.Play();

            Debug.Log("[ArmorGlow] ChestFlame aktif!");
        }

        /// <summary>
        /// Fills a 64×128 texture with white whose alpha forms a flame shape, so particle colors
        /// tint it; u and v run 0 to 1 across and up, and alpha falls off with distance from a
        /// wavering center line, relative to a width that narrows upward.
        /// </summary>
        private static Texture2D CreateFlameTexture()
        {
            int width = 64;
            int height = 128;

            Texture2D tex =
                new Texture2D(
                    width,
                    height,
                    TextureFormat.RGBA32,
                    false
                );

            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;

            for (int y = 0; y < height; y++)
            {
                float v =
                    (float)y / (height - 1);

                for (int x = 0; x < width; x++)
                {
                    float u =
                        (float)x / (width - 1);

                    // The center sways by sin(8v)·0.07·v, straight at the bottom and swinging more
                    // toward the top.
                    float center =
                        0.5f +
                        (
                            Mathf.Sin(v * 8f) *
                            0.07f *
                            v
                        );

                    float maxWidth =
                        Mathf.Lerp(
                            0.35f,
                            0.025f,
                            v
                        );

                    float distance =
                        Mathf.Abs(u - center);

                    // Example at v = 0.5: center ≈ 0.5 + sin(4)·0.035 ≈ 0.4735 and maxWidth =
                    // 0.1875, so a pixel on the center line gets 1 and one at u ≈ 0.661 gets 0.
                    float alpha =
                        1f -
                        (
                            distance /
                            maxWidth
                        );

                    // Clamping before Pow keeps pixels outside the width at 0 and avoids a
                    // negative base with a fractional power, which gives NaN.
                    alpha =
                        Mathf.Clamp01(alpha);

                    alpha =
                        Mathf.Pow(
                            alpha,
                            1.6f
                        );

                    // sin(v·π) is 0 at the bottom and top rows and 1 at mid-height, fading both
                    // ends.
                    alpha *=
                        Mathf.Sin(v * Mathf.PI);

                    tex.SetPixel(
                        x,
                        y,
                        new Color(
                            1f,
                            1f,
                            1f,
                            alpha
                        )
                    );
                }
            }

            // SetPixel changes only the CPU-side copy; Apply uploads it so the texture renders.
            tex.Apply();

            return tex;
        }

        /// <summary>
        /// Repeated calls do nothing once the list is empty and the flame is null.
        /// </summary>
        private static void Restore()
        {
            foreach (GlowPart part in parts)
            {
                if (part.renderer == null)
                    continue;

                part.renderer.SetPropertyBlock(
                    part.original,
                    part.index
                );
            }

            parts.Clear();

            if (chestFlame != null)
            {
                // Destroy takes effect at the end of the frame, so deactivating first hides the
                // flame at once.
                chestFlame.SetActive(false);

                Object.Destroy(chestFlame);

                chestFlame = null;
            }
        }
    }
}
