/*
 * Attaches looping flame particles to the local player's shoulders, arms, legs and feet while
 * SetAura reports the full set, and removes them when it does not. The Player.Update postfix
 * checks twice a second. On the first positive check, PrepareSources takes two particle systems
 * from a helper weapon prefab. CreateEffects then calls AddPoint for each bone spot, and AddPoint
 * calls CloneParticle once per source. Every created root object goes into the effects list; the
 * created flag stops the effects from being built twice.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace WarriorGloryPlus
{
    [HarmonyPatch(typeof(Player), "Update")]
    public static class SpectralFlames
    {
        /// <summary>
        /// Holds the parent objects of all clones; destroying a parent also destroys the clone
        /// under it.
        /// </summary>
        private static readonly List<GameObject> effects = new List<GameObject>();

        /// <summary>
        /// Records which player the effects belong to, so a different local player instance drops
        /// the old effects.
        /// </summary>
        private static Player currentPlayer;
        /// <summary>
        /// The next Time.time at which the set is checked; zero forces a check on the next call.
        /// </summary>
        private static float nextCheck;
        /// <summary>
        /// True only while at least one effect was built for the current player and set.
        /// </summary>
        private static bool created;

        /// <summary>
        /// Cached from the helper prefab and used only as templates to copy; they are never played
        /// themselves.
        /// </summary>
        private static ParticleSystem sourceBasic;
        private static ParticleSystem sourceFlames;

        public static void Postfix(Player __instance)
        {
            if (__instance != Player.m_localPlayer)
            {
                return;
            }

            if (currentPlayer != __instance)
            {
                ClearEffects();
                currentPlayer = __instance;
                nextCheck = 0f;
            }

            if (Time.time < nextCheck)
            {
                return;
            }

            // Limits the set check and rebuild work to once every half second instead of every
            // frame.
            nextCheck = Time.time + 0.5f;

            if (!SetAura.HasFullSet(__instance))
            {
                ClearEffects();
                return;
            }

            if (created)
            {
                return;
            }

            if (!PrepareSources())
            {
                return;
            }

            CreateEffects(__instance);
            // If no clone could be made, created stays false and the build is tried again at the
            // next check.
            created = effects.Count > 0;
        }

        private static bool PrepareSources()
        {
            if (sourceBasic != null && sourceFlames != null)
            {
                return true;
            }

            if (ZNetScene.instance == null)
            {
                return false;
            }

            GameObject helper = ZNetScene.instance.GetPrefab("THSwordGold_FrostFire");

            if (helper == null)
            {
                return false;
            }

            // Both children must exist at these exact paths. If either is missing, no flames are
            // built and the lookup repeats at every check.
            Transform basicTransform = helper.transform.Find("attach/Krom/Burny vfx/fx_Torch_Basic");
            Transform flamesTransform = helper.transform.Find("attach/Krom/Burny vfx/flames");

            if (basicTransform == null || flamesTransform == null)
            {
                return false;
            }

            sourceBasic = basicTransform.GetComponent<ParticleSystem>();
            sourceFlames = flamesTransform.GetComponent<ParticleSystem>();

            return sourceBasic != null && sourceFlames != null;
        }

        private static void CreateEffects(Player player)
        {
            // Runs the same 13 spots on each side, each making two clones, so a full build gives
            // up to 52 effects.
            string[] sides = new[] { "Left", "Right" };

            foreach (string side in sides)
            {
                AddPoint(player, side + "Shoulder", 0.14f, 0.08f, 0f, 0.65f, 0.045f, 12f);
                AddPoint(player, side + "Shoulder", 0.19f, 0.03f, 0.05f, 0.55f, 0.035f, 10f);
                AddPoint(player, side + "Shoulder", 0.14f, 0.04f, -0.07f, 0.55f, 0.035f, 10f);

                AddPoint(player, side + "Arm", 0.10f, 0.02f, 0f, 0.65f, 0.045f, 14f);
                AddPoint(player, side + "Arm", 0.10f, -0.12f, 0.02f, 0.60f, 0.040f, 12f);

                AddPoint(player, side + "ForeArm", 0.09f, 0.02f, 0f, 0.65f, 0.040f, 14f);
                AddPoint(player, side + "ForeArm", 0.08f, -0.12f, 0.02f, 0.60f, 0.035f, 12f);

                AddPoint(player, side + "UpLeg", 0.11f, -0.08f, 0.02f, 0.60f, 0.040f, 12f);
                AddPoint(player, side + "UpLeg", 0.10f, -0.20f, 0.02f, 0.55f, 0.035f, 10f);

                AddPoint(player, side + "Leg", 0.10f, -0.04f, 0.04f, 0.65f, 0.040f, 14f);
                AddPoint(player, side + "Leg", 0.09f, -0.16f, 0f, 0.60f, 0.035f, 12f);
                AddPoint(player, side + "Leg", 0.07f, -0.27f, 0f, 0.55f, 0.035f, 10f);

                AddPoint(player, side + "Foot", 0f, 0f, 0f, 0.70f, 0.060f, 28f);
            }

            Debug.Log("[FrostfireV5] Toplam efekt: " + effects.Count);
        }

        private static void AddPoint(
            Player player,
            string boneName,
            float outward,
            float upward,
            float forward,
            float scale,
            float radius,
            float rate)
        {
            Transform bone = null;

            // Takes the first transform with exactly this name in the player's hierarchy, inactive
            // ones included. The search runs again for every spot.
            foreach (Transform tr in player.GetComponentsInChildren<Transform>(true))
            {
                if (tr.name == boneName)
                {
                    bone = tr;
                    break;
                }
            }

            if (bone == null)
            {
                Debug.LogWarning("[FrostfireV5] Kemik yok: " + boneName);
                return;
            }

            // Left bones get a negative sign so the outward offset points away from the body:
            // LeftShoulder with 0.14 moves 0.14 toward the player's left.
            float sign = boneName.StartsWith("Left") ? -1f : 1f;

            Vector3 worldOffset =
                player.transform.right * sign * outward +
                player.transform.up * upward +
                player.transform.forward * forward;

            // The offset is built along the player's axes, then converted into the bone's own
            // space so it follows the bone once parented. The bone's scale is divided out as well.
            Vector3 localOffset = bone.InverseTransformVector(worldOffset);

            bool isFoot = boneName.EndsWith("Foot");

            // The basic source runs at a fraction of the given rate: a foot spot with 28 gets 18.2
            // per second here, a shoulder with 12 gets 4.8. The flames source below gets the full
            // rate.
            CloneParticle(
                sourceBasic,
                bone,
                localOffset,
                scale,
                radius,
                rate * (isFoot ? 0.65f : 0.40f),
                isFoot
            );

            CloneParticle(
                sourceFlames,
                bone,
                localOffset,
                scale,
                radius,
                rate,
                isFoot
            );
        }

        private static void CloneParticle(
            ParticleSystem source,
            Transform bone,
            Vector3 offset,
            float scale,
            float radius,
            float rate,
            bool isFoot)
        {
            // If the source hierarchy holds any component other than transforms, particle systems
            // and particle renderers, that source is skipped for this spot.
            foreach (Component c in source.GetComponentsInChildren<Component>(true))
            {
                if (!(c is Transform) &&
                    !(c is ParticleSystem) &&
                    !(c is ParticleSystemRenderer))
                {
                    Debug.LogWarning("[FrostfireV5] Kaynak atlandi: " + source.name);
                    return;
                }
            }

            GameObject parent = new GameObject(
                "WGP_FrostfireV5_" + bone.name + "_" + source.name
            );

            // The parent starts inactive, so the copy instantiated under it also stays inactive
            // and cannot emit before it is reconfigured.
            parent.SetActive(false);
            parent.transform.SetParent(bone, false);
            parent.transform.localPosition = offset;
            parent.transform.localRotation = Quaternion.identity;
            parent.transform.localScale = Vector3.one;

            GameObject child = Object.Instantiate(
                source.gameObject,
                parent.transform,
                false
            );

            child.transform.localPosition = Vector3.zero;
            child.transform.localRotation = Quaternion.identity;
            child.transform.localScale = Vector3.one;

            ParticleSystem ps = child.GetComponent<ParticleSystem>();

            if (ps == null)
            {
                Object.Destroy(parent);
                return;
            }

            // Clears anything the copy carried over. Stop(true) also stops nested systems, which
            // otherwise keep the source's settings, since only this root system is reconfigured.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            var main = ps.main;
            main.loop = true;
            main.playOnAwake = false;
            // Local simulation keeps particles moving with the bone. Local scaling uses only the
            // clone's own scale of one, so the bones' scale does not resize the flames.
            main.simulationSpace = ParticleSystemSimulationSpace.Local;
            main.scalingMode = ParticleSystemScalingMode.Local;

            // Multiplies the source's size: a source size of 1 with scale 0.65 becomes 0.65.
            main.startSizeMultiplier *= scale;
            main.startLifetime = isFoot
                ? new ParticleSystem.MinMaxCurve(0.30f, 0.50f)
                : new ParticleSystem.MinMaxCurve(0.55f, 0.85f);
            main.startSpeed = 0f;
            main.gravityModifier = 0f;
            main.maxParticles = isFoot ? 60 : 24;

            // Non-foot flames get 70 percent of the start alpha, so 1.0 becomes 0.7. Start colours
            // in other modes, such as gradients, are left unchanged.
            if (!isFoot)
            {
                ParticleSystem.MinMaxGradient startColor = main.startColor;

                if (startColor.mode == ParticleSystemGradientMode.Color)
                {
                    Color color = startColor.color;
                    color.a *= 0.70f;
                    main.startColor = color;
                }
                else if (startColor.mode == ParticleSystemGradientMode.TwoColors)
                {
                    Color min = startColor.colorMin;
                    Color max = startColor.colorMax;
                    min.a *= 0.70f;
                    max.a *= 0.70f;
                    main.startColor = new ParticleSystem.MinMaxGradient(min, max);
                }
            }

            var shape = ps.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.position = Vector3.zero;
            shape.rotation = Vector3.zero;
            shape.scale = Vector3.one;
            shape.radius = radius;
            shape.radiusThickness = 0.35f;

            var emission = ps.emission;
            emission.enabled = true;
            emission.rateOverTime = rate;
            emission.rateOverDistance = 0f;
            // Removes any bursts copied from the source, so only the steady rate emits.
            emission.SetBursts(new ParticleSystem.Burst[0]);

            var force = ps.forceOverLifetime;
            force.enabled = false;

            var inherit = ps.inheritVelocity;
            inherit.enabled = false;

            var external = ps.externalForces;
            external.enabled = false;

            var collision = ps.collision;
            collision.enabled = false;

            var trails = ps.trails;
            trails.enabled = false;

            // The upward drift is set in world space, so flames rise straight up whatever the
            // bone's rotation.
            var velocity = ps.velocityOverLifetime;
            velocity.enabled = true;
            velocity.space = ParticleSystemSimulationSpace.World;
            velocity.x = 0f;
            velocity.y = isFoot ? 0.12f : 0.08f;
            velocity.z = 0f;
            velocity.orbitalX = 0f;
            velocity.orbitalY = 0f;
            velocity.orbitalZ = 0f;
            velocity.radial = 0f;
            velocity.speedModifier = 1f;

            var noise = ps.noise;
            noise.enabled = true;
            noise.separateAxes = false;
            noise.strength = isFoot ? 0.018f : 0.020f;
            noise.frequency = 3f;
            noise.scrollSpeed = 0.8f;

            // Caps particle speed and damps 85 percent of any excess, keeping noise and drift to a
            // slow flicker near the bone.
            var limit = ps.limitVelocityOverLifetime;
            limit.enabled = true;
            limit.separateAxes = false;
            limit.limit = isFoot ? 0.15f : 0.12f;
            limit.dampen = 0.85f;

            ParticleSystemRenderer renderer = ps.GetComponent<ParticleSystemRenderer>();

            if (renderer != null)
            {
                // Zero velocity scale stops stretched particles from lengthening with speed; only
                // the fixed length scale applies.
                renderer.velocityScale = 0f;

                if (renderer.renderMode == ParticleSystemRenderMode.Stretch)
                {
                    renderer.lengthScale = isFoot ? 1.2f : 1.8f;
                }
            }

            // The parent, not the clone, is stored, so ClearEffects removes both.
            effects.Add(parent);

            child.SetActive(true);
            parent.SetActive(true);

            ps.Play(true);

            Debug.Log("[FrostfireV5] Aktif: " + bone.name + " / " + source.name);
        }

        /// <summary>
        /// Destroys every effect and resets created so the next check may rebuild. Entries already
        /// destroyed elsewhere, for example with the player, are skipped.
        /// </summary>
        private static void ClearEffects()
        {
            foreach (GameObject effect in effects)
            {
                if (effect == null)
                {
                    continue;
                }

                // Destroy takes effect only at the end of the frame, so the object is hidden
                // first.
                effect.SetActive(false);
                Object.Destroy(effect);
            }

            effects.Clear();
            created = false;
        }
    }
}
