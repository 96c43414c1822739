// Stand-in for part of the Unity engine: ParticleSystem (its settings and modules, play state)
// and ParticleSystemRenderer. Not the engine rebuilt: only the members the plug-in and the game
// stand-in call. No particle is simulated: a system keeps its settings and whether it plays. As in
// the engine, the modules are structs that write through to their system.
using System;

namespace UnityEngine
{
    public enum ParticleSystemScalingMode
    {
        Hierarchy,
        Local,
        Shape
    }

    public enum ParticleSystemSimulationSpace
    {
        Local,
        World,
        Custom
    }

    public enum ParticleSystemShapeType
    {
        Sphere,
        Hemisphere,
        Cone,
        Box,
        Mesh,
        ConeVolume,
        Circle,
        SingleSidedEdge,
        MeshRenderer,
        SkinnedMeshRenderer,
        BoxShell,
        BoxEdge,
        Donut,
        Rectangle,
        Sprite,
        SpriteRenderer
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear,
        StopEmitting
    }

    public enum ParticleSystemCurveMode
    {
        Constant,
        Curve,
        TwoCurves,
        TwoConstants
    }

    public enum ParticleSystemGradientMode
    {
        Color,
        Gradient,
        TwoColors,
        TwoGradients,
        RandomColor
    }

    public enum ParticleSystemRenderMode
    {
        Billboard,
        Stretch,
        HorizontalBillboard,
        VerticalBillboard,
        Mesh,
        None
    }

    public class ParticleSystemRenderer : Renderer
    {
        [SerializeField] private ParticleSystemRenderMode m_RenderMode = ParticleSystemRenderMode.Billboard;
        [SerializeField] private Mesh m_Mesh;
        [SerializeField] private float m_MinParticleSize;
        [SerializeField] private float m_MaxParticleSize = 0.5f;
        [SerializeField] private Material m_TrailMaterial;

        public ParticleSystemRenderMode renderMode { get => m_RenderMode; set => m_RenderMode = value; }
        public Mesh mesh { get => m_Mesh; set => m_Mesh = value; }
        public float minParticleSize { get => m_MinParticleSize; set => m_MinParticleSize = value; }
        public float maxParticleSize { get => m_MaxParticleSize; set => m_MaxParticleSize = value; }
        public Material trailMaterial { get => m_TrailMaterial; set => m_TrailMaterial = value; }
    }

    public class ParticleSystem : Component
    {
        /// <summary>Everything the modules show, in one serializable block so Instantiate copies it.</summary>
        [Serializable]
        internal sealed class Settings
        {
            // main
            public float duration = 5f;
            public bool loop = true;
            public bool prewarm;
            public MinMaxCurve startDelay = 0f;
            public MinMaxCurve startLifetime = 5f;
            public MinMaxCurve startSpeed = 5f;
            public MinMaxCurve startSize = 1f;
            public MinMaxCurve startRotation = 0f;
            public MinMaxGradient startColor = Color.white;
            public MinMaxCurve gravityModifier = 0f;
            public ParticleSystemSimulationSpace simulationSpace = ParticleSystemSimulationSpace.Local;
            public Transform customSimulationSpace;
            public float simulationSpeed = 1f;
            public ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
            public bool playOnAwake = true;
            public int maxParticles = 1000;

            // emission
            public bool emissionEnabled = true;
            public MinMaxCurve rateOverTime = 10f;
            public MinMaxCurve rateOverDistance = 0f;

            // shape
            public bool shapeEnabled = true;
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public Vector3 shapePosition = Vector3.zero;
            public Vector3 shapeRotation = Vector3.zero;
            public Vector3 shapeScale = Vector3.one;
            public float radius = 1f;
            public float angle = 25f;
            public float arc = 360f;
            public float randomDirectionAmount;
            public Mesh shapeMesh;

            // colour over lifetime
            public bool colorOverLifetimeEnabled;
            public MinMaxGradient colorOverLifetime = Color.white;

            // size over lifetime
            public bool sizeOverLifetimeEnabled;
            public MinMaxCurve sizeOverLifetime = 1f;
        }

        [SerializeField] internal Settings m_Settings = new Settings();

        private bool m_Awoken;
        private bool m_Playing;
        private bool m_Paused;

        internal override void OnAdded()
        {
            if (GetComponent<ParticleSystemRenderer>() == null)
            {
                gameObject.AddComponent<ParticleSystemRenderer>();
            }
        }

        internal override void Sync()
        {
            if (!m_Awoken && gameObject.activeInHierarchy)
            {
                m_Awoken = true;
                if (m_Settings.playOnAwake)
                {
                    m_Playing = true;
                }
            }
        }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(this);

        public bool isPlaying => m_Playing && !m_Paused;
        public bool isEmitting => m_Playing && !m_Paused;
        public bool isStopped => !m_Playing;
        public bool isPaused => m_Paused;

        /// <summary>Always 0: no particle is simulated.</summary>
        public int particleCount => 0;
        public float time { get; set; }

        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.m_Playing = true;
                ps.m_Paused = false;
            }
        }

        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.m_Playing = false;
                ps.m_Paused = false;
            }
        }

        public void Pause(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.m_Paused = ps.m_Playing;
            }
        }

        public void Clear(bool withChildren = true) { }
        public void Emit(int count) { }
        public void Simulate(float t, bool withChildren = true, bool restart = true) { }

        private ParticleSystem[] Systems(bool withChildren) =>
            withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public struct MainModule
        {
            private readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem system) => m_System = system;
            private Settings S => m_System.m_Settings;

            public float duration { get => S.duration; set => S.duration = value; }
            public bool loop { get => S.loop; set => S.loop = value; }
            public bool prewarm { get => S.prewarm; set => S.prewarm = value; }
            public MinMaxCurve startDelay { get => S.startDelay; set => S.startDelay = value; }
            public MinMaxCurve startLifetime { get => S.startLifetime; set => S.startLifetime = value; }
            public float startLifetimeMultiplier { get => S.startLifetime.curveMultiplier; set => S.startLifetime.curveMultiplier = value; }
            public MinMaxCurve startSpeed { get => S.startSpeed; set => S.startSpeed = value; }
            public float startSpeedMultiplier { get => S.startSpeed.curveMultiplier; set => S.startSpeed.curveMultiplier = value; }
            public MinMaxCurve startSize { get => S.startSize; set => S.startSize = value; }
            public float startSizeMultiplier { get => S.startSize.curveMultiplier; set => S.startSize.curveMultiplier = value; }
            public MinMaxCurve startRotation { get => S.startRotation; set => S.startRotation = value; }
            public MinMaxGradient startColor { get => S.startColor; set => S.startColor = value; }
            public MinMaxCurve gravityModifier { get => S.gravityModifier; set => S.gravityModifier = value; }
            public float gravityModifierMultiplier { get => S.gravityModifier.curveMultiplier; set => S.gravityModifier.curveMultiplier = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => S.simulationSpace; set => S.simulationSpace = value; }
            public Transform customSimulationSpace { get => S.customSimulationSpace; set => S.customSimulationSpace = value; }
            public float simulationSpeed { get => S.simulationSpeed; set => S.simulationSpeed = value; }
            public ParticleSystemScalingMode scalingMode { get => S.scalingMode; set => S.scalingMode = value; }
            public bool playOnAwake { get => S.playOnAwake; set => S.playOnAwake = value; }
            public int maxParticles { get => S.maxParticles; set => S.maxParticles = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem m_System;
            internal EmissionModule(ParticleSystem system) => m_System = system;
            private Settings S => m_System.m_Settings;

            public bool enabled { get => S.emissionEnabled; set => S.emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => S.rateOverTime; set => S.rateOverTime = value; }
            public float rateOverTimeMultiplier { get => S.rateOverTime.curveMultiplier; set => S.rateOverTime.curveMultiplier = value; }
            public MinMaxCurve rateOverDistance { get => S.rateOverDistance; set => S.rateOverDistance = value; }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem m_System;
            internal ShapeModule(ParticleSystem system) => m_System = system;
            private Settings S => m_System.m_Settings;

            public bool enabled { get => S.shapeEnabled; set => S.shapeEnabled = value; }
            public ParticleSystemShapeType shapeType { get => S.shapeType; set => S.shapeType = value; }
            public Vector3 position { get => S.shapePosition; set => S.shapePosition = value; }
            public Vector3 rotation { get => S.shapeRotation; set => S.shapeRotation = value; }
            public Vector3 scale { get => S.shapeScale; set => S.shapeScale = value; }
            public float radius { get => S.radius; set => S.radius = value; }
            public float angle { get => S.angle; set => S.angle = value; }
            public float arc { get => S.arc; set => S.arc = value; }
            public float randomDirectionAmount { get => S.randomDirectionAmount; set => S.randomDirectionAmount = value; }
            public Mesh mesh { get => S.shapeMesh; set => S.shapeMesh = value; }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem m_System;
            internal ColorOverLifetimeModule(ParticleSystem system) => m_System = system;
            private Settings S => m_System.m_Settings;

            public bool enabled { get => S.colorOverLifetimeEnabled; set => S.colorOverLifetimeEnabled = value; }
            public MinMaxGradient color { get => S.colorOverLifetime; set => S.colorOverLifetime = value; }
        }

        public struct SizeOverLifetimeModule
        {
            private readonly ParticleSystem m_System;
            internal SizeOverLifetimeModule(ParticleSystem system) => m_System = system;
            private Settings S => m_System.m_Settings;

            public bool enabled { get => S.sizeOverLifetimeEnabled; set => S.sizeOverLifetimeEnabled = value; }
            public MinMaxCurve size { get => S.sizeOverLifetime; set => S.sizeOverLifetime = value; }
            public float sizeMultiplier { get => S.sizeOverLifetime.curveMultiplier; set => S.sizeOverLifetime.curveMultiplier = value; }
        }

        /// <summary>A constant, a random pick between two constants, or a curve (or two) times a multiplier.</summary>
        [Serializable]
        public struct MinMaxCurve
        {
            [SerializeField] private ParticleSystemCurveMode m_Mode;
            [SerializeField] private float m_CurveMultiplier;
            [SerializeField] private float m_ConstantMin;
            [SerializeField] private float m_ConstantMax;
            [SerializeField] private AnimationCurve m_CurveMin;
            [SerializeField] private AnimationCurve m_CurveMax;

            public MinMaxCurve(float constant)
            {
                m_Mode = ParticleSystemCurveMode.Constant;
                m_CurveMultiplier = 1f;
                m_ConstantMin = constant;
                m_ConstantMax = constant;
                m_CurveMin = null;
                m_CurveMax = null;
            }

            public MinMaxCurve(float min, float max) : this(max)
            {
                m_Mode = ParticleSystemCurveMode.TwoConstants;
                m_ConstantMin = min;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve) : this(0f)
            {
                m_Mode = ParticleSystemCurveMode.Curve;
                m_CurveMultiplier = multiplier;
                m_CurveMax = curve;
            }

            public MinMaxCurve(float multiplier, AnimationCurve min, AnimationCurve max) : this(0f)
            {
                m_Mode = ParticleSystemCurveMode.TwoCurves;
                m_CurveMultiplier = multiplier;
                m_CurveMin = min;
                m_CurveMax = max;
            }

            public ParticleSystemCurveMode mode { get => m_Mode; set => m_Mode = value; }

            /// <summary>The constant; for curves the multiplier.</summary>
            public float curveMultiplier
            {
                get => m_Mode == ParticleSystemCurveMode.Constant ? m_ConstantMax : m_CurveMultiplier;
                set
                {
                    if (m_Mode == ParticleSystemCurveMode.Constant)
                    {
                        m_ConstantMax = value;
                    }
                    else
                    {
                        m_CurveMultiplier = value;
                    }
                }
            }

            public float constant { get => m_ConstantMax; set => m_ConstantMax = value; }
            public float constantMin { get => m_ConstantMin; set => m_ConstantMin = value; }
            public float constantMax { get => m_ConstantMax; set => m_ConstantMax = value; }
            public AnimationCurve curve { get => m_CurveMax; set => m_CurveMax = value; }
            public AnimationCurve curveMin { get => m_CurveMin; set => m_CurveMin = value; }
            public AnimationCurve curveMax { get => m_CurveMax; set => m_CurveMax = value; }

            /// <summary>The value at a normalised time, lerp choosing between min and max.</summary>
            public float Evaluate(float time, float lerpFactor = 1f)
            {
                switch (m_Mode)
                {
                    case ParticleSystemCurveMode.Constant:
                        return m_ConstantMax;
                    case ParticleSystemCurveMode.TwoConstants:
                        return Mathf.Lerp(m_ConstantMin, m_ConstantMax, lerpFactor);
                    case ParticleSystemCurveMode.Curve:
                        return (m_CurveMax?.Evaluate(time) ?? 0f) * m_CurveMultiplier;
                    default:
                        return Mathf.Lerp(m_CurveMin?.Evaluate(time) ?? 0f, m_CurveMax?.Evaluate(time) ?? 0f, lerpFactor) * m_CurveMultiplier;
                }
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        /// <summary>A colour, a gradient, or a random pick between two of either.</summary>
        [Serializable]
        public struct MinMaxGradient
        {
            [SerializeField] private ParticleSystemGradientMode m_Mode;
            [SerializeField] private Color m_ColorMin;
            [SerializeField] private Color m_ColorMax;
            [SerializeField] private Gradient m_GradientMin;
            [SerializeField] private Gradient m_GradientMax;

            public MinMaxGradient(Color color)
            {
                m_Mode = ParticleSystemGradientMode.Color;
                m_ColorMin = color;
                m_ColorMax = color;
                m_GradientMin = null;
                m_GradientMax = null;
            }

            public MinMaxGradient(Color min, Color max) : this(max)
            {
                m_Mode = ParticleSystemGradientMode.TwoColors;
                m_ColorMin = min;
            }

            public MinMaxGradient(Gradient gradient) : this(Color.white)
            {
                m_Mode = ParticleSystemGradientMode.Gradient;
                m_GradientMax = gradient;
            }

            public MinMaxGradient(Gradient min, Gradient max) : this(Color.white)
            {
                m_Mode = ParticleSystemGradientMode.TwoGradients;
                m_GradientMin = min;
                m_GradientMax = max;
            }

            public ParticleSystemGradientMode mode { get => m_Mode; set => m_Mode = value; }
            public Color color { get => m_ColorMax; set => m_ColorMax = value; }
            public Color colorMin { get => m_ColorMin; set => m_ColorMin = value; }
            public Color colorMax { get => m_ColorMax; set => m_ColorMax = value; }
            public Gradient gradient { get => m_GradientMax; set => m_GradientMax = value; }
            public Gradient gradientMin { get => m_GradientMin; set => m_GradientMin = value; }
            public Gradient gradientMax { get => m_GradientMax; set => m_GradientMax = value; }

            public Color Evaluate(float time, float lerpFactor = 1f)
            {
                switch (m_Mode)
                {
                    case ParticleSystemGradientMode.Color:
                        return m_ColorMax;
                    case ParticleSystemGradientMode.TwoColors:
                        return Color.Lerp(m_ColorMin, m_ColorMax, lerpFactor);
                    case ParticleSystemGradientMode.Gradient:
                    case ParticleSystemGradientMode.RandomColor:
                        return m_GradientMax?.Evaluate(time) ?? Color.white;
                    default:
                        return Color.Lerp(m_GradientMin?.Evaluate(time) ?? Color.white, m_GradientMax?.Evaluate(time) ?? Color.white, lerpFactor);
                }
            }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }
    }
}
