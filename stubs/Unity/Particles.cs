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
        Local
    }

    public enum ParticleSystemSimulationSpace
    {
        Local,
        World
    }

    public enum ParticleSystemShapeType
    {
        Cone,
        Box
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
        TwoConstants
    }

    public enum ParticleSystemGradientMode
    {
        Color,
        Gradient
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class ParticleSystem : Component
    {
        /// <summary>Everything the modules show, in one serializable block so Instantiate copies it.</summary>
        [Serializable]
        internal sealed class Settings
        {
            // main
            public bool loop = true;
            public MinMaxCurve startLifetime = 5f;
            public MinMaxCurve startSpeed = 5f;
            public MinMaxCurve startSize = 1f;
            public MinMaxGradient startColor = Color.white;
            public MinMaxCurve gravityModifier = 0f;
            public ParticleSystemSimulationSpace simulationSpace = ParticleSystemSimulationSpace.Local;
            public ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
            public bool playOnAwake = true;
            public int maxParticles = 1000;

            // emission
            public MinMaxCurve rateOverTime = 10f;

            // shape
            public bool shapeEnabled = true;
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public Vector3 shapePosition = Vector3.zero;
            public Vector3 shapeScale = Vector3.one;
            public float randomDirectionAmount;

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

        public bool isPlaying => m_Playing;

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.m_Playing = true;
            }
        }

        /// <summary>
        /// stopBehavior is ignored, and each system only stops playing, since no particles exist.
        /// In Unity, StopEmittingAndClear also removes the live particles, while StopEmitting lets
        /// them finish their lifetime.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.m_Playing = false;
            }
        }

        private ParticleSystem[] Systems(bool withChildren) =>
            withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public struct MainModule
        {
            private readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem system) => m_System = system;
            private Settings S => m_System.m_Settings;

            public bool loop { get => S.loop; set => S.loop = value; }
            public MinMaxCurve startLifetime { get => S.startLifetime; set => S.startLifetime = value; }
            public MinMaxCurve startSpeed { get => S.startSpeed; set => S.startSpeed = value; }
            public MinMaxCurve startSize { get => S.startSize; set => S.startSize = value; }
            public MinMaxGradient startColor { get => S.startColor; set => S.startColor = value; }
            public MinMaxCurve gravityModifier { get => S.gravityModifier; set => S.gravityModifier = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => S.simulationSpace; set => S.simulationSpace = value; }
            public ParticleSystemScalingMode scalingMode { get => S.scalingMode; set => S.scalingMode = value; }
            public bool playOnAwake { get => S.playOnAwake; set => S.playOnAwake = value; }
            public int maxParticles { get => S.maxParticles; set => S.maxParticles = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem m_System;
            internal EmissionModule(ParticleSystem system) => m_System = system;
            private Settings S => m_System.m_Settings;

            public MinMaxCurve rateOverTime { get => S.rateOverTime; set => S.rateOverTime = value; }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem m_System;
            internal ShapeModule(ParticleSystem system) => m_System = system;
            private Settings S => m_System.m_Settings;

            public bool enabled { get => S.shapeEnabled; set => S.shapeEnabled = value; }
            public ParticleSystemShapeType shapeType { get => S.shapeType; set => S.shapeType = value; }
            public Vector3 position { get => S.shapePosition; set => S.shapePosition = value; }
            public Vector3 scale { get => S.shapeScale; set => S.shapeScale = value; }
            public float randomDirectionAmount { get => S.randomDirectionAmount; set => S.randomDirectionAmount = value; }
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
        }

        /// <summary>A constant, a random pick between two constants, or a curve (or two) times a multiplier.</summary>
        [Serializable]
        public struct MinMaxCurve
        {
            /// <summary>
            /// These fields can only be set through the constructors and the implicit conversion,
            /// never read back. Unity's MinMaxCurve also exposes mode, constant, constantMin,
            /// constantMax, curveMultiplier, the curves and Evaluate.
            /// </summary>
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

            public MinMaxGradient(Gradient gradient) : this(Color.white)
            {
                m_Mode = ParticleSystemGradientMode.Gradient;
                m_GradientMax = gradient;
            }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }
    }
}
