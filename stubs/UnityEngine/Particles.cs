// Stand-in for Unity's particle system: its modules write through to the system, nothing is simulated.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace
    {
        World = 1
    }

    public enum ParticleSystemShapeType
    {
        Sphere = 0,
        Cone = 4
    }

    public enum ParticleSystemRenderMode
    {
        Mesh = 4
    }

    public sealed class ParticleSystem : Component
    {
        private bool _loop = true;
        private ParticleSystemSimulationSpace _simulationSpace;
        private int _maxParticles = 1000;
        private MinMaxCurve _startLifetime = 5f;
        private MinMaxCurve _startSpeed = 5f;
        private MinMaxCurve _startSize = 1f;
        private MinMaxGradient _startColor = Color.white;
        private MinMaxCurve _gravityModifier = 0f;
        private MinMaxCurve _rateOverTime = 10f;
        private ParticleSystemShapeType _shapeType = ParticleSystemShapeType.Cone;
        private float _radius = 1f;
        private bool _noiseEnabled;
        private MinMaxCurve _noiseStrength = 1f;
        private float _noiseFrequency = 0.5f;
        private MinMaxCurve _noiseScrollSpeed = 0f;

        public MainModule main => new MainModule(this);

        public EmissionModule emission => new EmissionModule(this);

        public ShapeModule shape => new ShapeModule(this);

        public NoiseModule noise => new NoiseModule(this);

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant)
                : this(constant, constant)
            {
            }

            public MinMaxCurve(float min, float max)
            {
                constantMin = min;
                constantMax = max;
            }

            public float constantMin { get; }

            public float constantMax { get; }

            public float constant => constantMax;

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public Color color { get; private set; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient { color = color };
        }

        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system) => _system = system;

            public bool loop { get => _system._loop; set => _system._loop = value; }

            public ParticleSystemSimulationSpace simulationSpace { get => _system._simulationSpace; set => _system._simulationSpace = value; }

            public int maxParticles { get => _system._maxParticles; set => _system._maxParticles = value; }

            public MinMaxCurve startLifetime { get => _system._startLifetime; set => _system._startLifetime = value; }

            public MinMaxCurve startSpeed { get => _system._startSpeed; set => _system._startSpeed = value; }

            public MinMaxCurve startSize { get => _system._startSize; set => _system._startSize = value; }

            public MinMaxGradient startColor { get => _system._startColor; set => _system._startColor = value; }

            public MinMaxCurve gravityModifier { get => _system._gravityModifier; set => _system._gravityModifier = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem _system;

            internal EmissionModule(ParticleSystem system) => _system = system;

            public MinMaxCurve rateOverTime { get => _system._rateOverTime; set => _system._rateOverTime = value; }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem _system;

            internal ShapeModule(ParticleSystem system) => _system = system;

            public ParticleSystemShapeType shapeType { get => _system._shapeType; set => _system._shapeType = value; }

            public float radius { get => _system._radius; set => _system._radius = value; }
        }

        public struct NoiseModule
        {
            private readonly ParticleSystem _system;

            internal NoiseModule(ParticleSystem system) => _system = system;

            public bool enabled { get => _system._noiseEnabled; set => _system._noiseEnabled = value; }

            public MinMaxCurve strength { get => _system._noiseStrength; set => _system._noiseStrength = value; }

            public float frequency { get => _system._noiseFrequency; set => _system._noiseFrequency = value; }

            public MinMaxCurve scrollSpeed { get => _system._noiseScrollSpeed; set => _system._noiseScrollSpeed = value; }
        }
    }

    public sealed class ParticleSystemRenderer : Component
    {
        /// <summary>
        /// Reading material returns the very object that was set, unlike Unity's Renderer.material,
        /// which clones a shared material on first access so that edits touch only this renderer.
        /// </summary>
        public Material material { get; set; }

        public ParticleSystemRenderMode renderMode { get; set; }

        public Mesh mesh { get; set; }

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public bool receiveShadows { get; set; } = true;
    }
}
