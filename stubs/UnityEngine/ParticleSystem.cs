/*
 * Stand-in for the Unity engine's particle system, with no simulation: each module keeps the
 * settings written to it, starting from Unity's defaults, Play and Stop set whether it plays, and
 * an instantiated copy gets its own copy of every module.
 */
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public MainModule main = new MainModule();
        public ShapeModule shape = new ShapeModule { enabled = true };
        public EmissionModule emission = new EmissionModule { enabled = true };
        public VelocityOverLifetimeModule velocityOverLifetime = new VelocityOverLifetimeModule();
        public SizeOverLifetimeModule sizeOverLifetime = new SizeOverLifetimeModule();
        public ColorOverLifetimeModule colorOverLifetime = new ColorOverLifetimeModule();
        public NoiseModule noise = new NoiseModule();
        public LimitVelocityOverLifetimeModule limitVelocityOverLifetime = new LimitVelocityOverLifetimeModule();
        public ForceOverLifetimeModule forceOverLifetime = new ForceOverLifetimeModule();
        public InheritVelocityModule inheritVelocity = new InheritVelocityModule();
        public ExternalForcesModule externalForces = new ExternalForcesModule();
        public CollisionModule collision = new CollisionModule();
        public TrailModule trails = new TrailModule();
        public CustomDataModule customData = new CustomDataModule();
        public TextureSheetAnimationModule textureSheetAnimation = new TextureSheetAnimationModule();

        public bool isPlaying { get; private set; }

        public void Play()
        {
            Play(true);
        }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
                system.isPlaying = true;
        }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            // The stop behaviour is ignored: with no particles there is nothing to clear, so
            // StopEmittingAndClear and StopEmitting act alike here, unlike Unity, where only the
            // first removes the live particles.
            foreach (ParticleSystem system in Systems(withChildren))
                system.isPlaying = false;
        }

        private ParticleSystem[] Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new ParticleSystem[] { this };
        }

        internal override Component Clone()
        {
            ParticleSystem copy = (ParticleSystem)base.Clone();

            foreach (FieldInfo field in typeof(ParticleSystem).GetFields())
                field.SetValue(copy, ((Module)field.GetValue(this)).Copy());

            // The copy never starts by itself, whatever playOnAwake holds, whereas in Unity a
            // system with playOnAwake set begins playing when its object is instantiated active.
            copy.isPlaying = false;
            return copy;
        }

        public class Module
        {
            public bool enabled;

            internal Module Copy()
            {
                // The copy is shallow, so an AnimationCurve or Gradient held in a MinMaxCurve or
                // MinMaxGradient stays shared with the original, whereas a copy instantiated in
                // Unity has its own curves and gradients.
                return (Module)MemberwiseClone();
            }
        }

        public class MainModule : Module
        {
            public bool loop = true;
            public float duration = 5f;
            public MinMaxCurve startLifetime = 5f;
            public MinMaxCurve startSpeed = 5f;
            public MinMaxCurve startSize = 1f;
            public MinMaxGradient startColor = Color.white;
            public ParticleSystemSimulationSpace simulationSpace = ParticleSystemSimulationSpace.Local;
            public ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
            public int maxParticles = 1000;
            public MinMaxCurve gravityModifier = 0f;
            public bool playOnAwake = true;

            /// <summary>
            /// The multiplier of the start size, which for constants is the upper constant.
            /// </summary>
            public float startSizeMultiplier
            {
                get { return startSize.constantMax; }
                set { startSize.constantMax = value; }
            }
        }

        public class ShapeModule : Module
        {
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public float radius = 1f;
            public float radiusThickness = 1f;
            public Vector3 position;
            public Vector3 rotation;
            public Vector3 scale = Vector3.one;
        }

        public class EmissionModule : Module
        {
            private Burst[] bursts = new Burst[0];

            public MinMaxCurve rateOverTime = 10f;
            public MinMaxCurve rateOverDistance = 0f;

            public int burstCount
            {
                get { return bursts.Length; }
            }

            public void SetBursts(Burst[] bursts)
            {
                this.bursts = (Burst[])bursts.Clone();
            }
        }

        public class VelocityOverLifetimeModule : Module
        {
            public ParticleSystemSimulationSpace space = ParticleSystemSimulationSpace.Local;
            public MinMaxCurve x;
            public MinMaxCurve y;
            public MinMaxCurve z;
            public MinMaxCurve orbitalX;
            public MinMaxCurve orbitalY;
            public MinMaxCurve orbitalZ;
            public MinMaxCurve radial;
            public MinMaxCurve speedModifier = 1f;
        }

        public class SizeOverLifetimeModule : Module
        {
            public MinMaxCurve size = 1f;
        }

        public class ColorOverLifetimeModule : Module
        {
            public MinMaxGradient color = Color.white;
        }

        public class NoiseModule : Module
        {
            public bool separateAxes;
            public MinMaxCurve strength = 1f;
            public float frequency = 0.5f;
            public MinMaxCurve scrollSpeed = 0f;
        }

        public class LimitVelocityOverLifetimeModule : Module
        {
            public bool separateAxes;
            public MinMaxCurve limit = 1f;
            public float dampen;
        }

        public class ForceOverLifetimeModule : Module
        {
        }

        public class InheritVelocityModule : Module
        {
        }

        public class ExternalForcesModule : Module
        {
        }

        public class CollisionModule : Module
        {
        }

        public class TrailModule : Module
        {
        }

        public class CustomDataModule : Module
        {
        }

        public class TextureSheetAnimationModule : Module
        {
            public int numTilesX = 1;
            public int numTilesY = 1;
        }

        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constantMin;
            public float constantMax;
            public float curveMultiplier;
            public AnimationCurve curve;

            public MinMaxCurve(float constant)
                : this()
            {
                constantMax = constant;
            }

            public MinMaxCurve(float min, float max)
                : this()
            {
                mode = ParticleSystemCurveMode.TwoConstants;
                constantMin = min;
                constantMax = max;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve)
                : this()
            {
                mode = ParticleSystemCurveMode.Curve;
                curveMultiplier = multiplier;
                this.curve = curve;
            }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }
        }

        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode;
            public Color colorMin;
            public Color colorMax;
            public Gradient gradient;

            public MinMaxGradient(Color color)
                : this()
            {
                colorMax = color;
            }

            public MinMaxGradient(Color min, Color max)
                : this()
            {
                mode = ParticleSystemGradientMode.TwoColors;
                colorMin = min;
                colorMax = max;
            }

            public MinMaxGradient(Gradient gradient)
                : this()
            {
                mode = ParticleSystemGradientMode.Gradient;
                this.gradient = gradient;
            }

            public Color color
            {
                get { return colorMax; }
                set { colorMax = value; }
            }

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
            }
        }

        public struct Burst
        {
            public float time;
            public float count;

            public Burst(float time, float count)
            {
                this.time = time;
                this.count = count;
            }
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
        private readonly ParticleSystemVertexStream[] streams =
        {
            ParticleSystemVertexStream.Position,
            ParticleSystemVertexStream.Normal,
            ParticleSystemVertexStream.Color,
            ParticleSystemVertexStream.UV
        };

        public ParticleSystemRenderMode renderMode { get; set; }

        public float lengthScale { get; set; } = 2f;

        public float velocityScale { get; set; }

        public void GetActiveVertexStreams(List<ParticleSystemVertexStream> streams)
        {
            streams.Clear();
            streams.AddRange(this.streams);
        }
    }

    public class AnimationCurve
    {
        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public Keyframe[] keys { get; set; }
    }

    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    public class Gradient
    {
        /// <summary>
        /// A new gradient has no keys here, while in Unity it starts with white colour keys and
        /// opaque alpha keys at both ends.
        /// </summary>
        public GradientColorKey[] colorKeys { get; set; } = new GradientColorKey[0];

        public GradientAlphaKey[] alphaKeys { get; set; } = new GradientAlphaKey[0];

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color color, float time)
        {
            this.color = color;
            this.time = time;
        }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    public enum ParticleSystemSimulationSpace
    {
        Local,
        World,
        Custom
    }

    public enum ParticleSystemScalingMode
    {
        Hierarchy,
        Local,
        Shape
    }

    /// <summary>
    /// The numbers differ from Unity's, where Hemisphere is 2, Cone 4 and Box 5 because further
    /// shapes sit between them, so an int cast to this type gives another shape here.
    /// </summary>
    public enum ParticleSystemShapeType
    {
        Sphere,
        Hemisphere,
        Cone,
        Box
    }

    public enum ParticleSystemRenderMode
    {
        Billboard,
        Stretch,
        HorizontalBillboard,
        VerticalBillboard,
        Mesh
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear,
        StopEmitting
    }

    public enum ParticleSystemGradientMode
    {
        Color,
        Gradient,
        TwoColors,
        TwoGradients,
        RandomColor
    }

    public enum ParticleSystemCurveMode
    {
        Constant,
        Curve,
        TwoCurves,
        TwoConstants
    }

    public enum ParticleSystemVertexStream
    {
        Position,
        Normal,
        Tangent,
        Color,
        UV
    }
}
