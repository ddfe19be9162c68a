// Stand-in for Unity's ParticleSystem and ParticleSystemRenderer: play state, module settings and the particles that
// are emitted or set are kept; nothing is simulated (particles neither move nor age) and nothing is drawn. Particle
// collisions are sent by the host (EngineHost.SendParticleCollision).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local, World, Custom }

    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }

    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, Circle = 10, MeshRenderer = 13, SkinnedMeshRenderer = 14 }

    public enum ParticleSystemRenderMode { Billboard, Stretch, HorizontalBillboard, VerticalBillboard, Mesh, None }

    public enum ParticleSystemRenderSpace { View, World, Local, Facing, Velocity }

    public struct ParticleCollisionEvent
    {
        public Vector3 intersection { get; set; }

        public Vector3 normal { get; set; }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }

        public ParticleSystemRenderSpace alignment { get; set; }
    }

    public sealed class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) : this(constant, constant) { }

            public MinMaxCurve(float min, float max)
            {
                constantMin = min;
                constantMax = max;
            }

            public float constantMin { get; set; }

            public float constantMax { get; set; }

            public float constant { get { return constantMax; } set { constantMin = constantMax = value; } }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color) : this() { this.color = color; }

            public MinMaxGradient(Color min, Color max) : this()
            {
                mode = ParticleSystemGradientMode.TwoColors;
                colorMin = min;
                colorMax = max;
            }

            public ParticleSystemGradientMode mode { get; set; }

            public Color color { get; set; }

            public Color colorMin { get; set; }

            public Color colorMax { get; set; }

            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        // The modules are the system's own settings: a copy of one is the same module, as in Unity.
        [Serializable]
        public sealed class MainModule
        {
            public float duration { get; set; } = 5f;

            public bool loop { get; set; } = true;

            public bool playOnAwake { get; set; } = true;

            public int maxParticles { get; set; } = 1000;

            public MinMaxCurve startLifetime { get; set; } = 5f;

            public MinMaxCurve startSpeed { get; set; } = 5f;

            public MinMaxCurve startSize { get; set; } = 1f;

            public MinMaxGradient startColor { get; set; } = Color.white;

            public ParticleSystemSimulationSpace simulationSpace { get; set; }

            public Transform customSimulationSpace { get; set; }
        }

        [Serializable]
        public sealed class EmissionModule
        {
            public bool enabled { get; set; } = true;

            public MinMaxCurve rateOverTime { get; set; } = 10f;
        }

        [Serializable]
        public sealed class ShapeModule
        {
            public bool enabled { get; set; } = true;

            public ParticleSystemShapeType shapeType { get; set; } = ParticleSystemShapeType.Cone;

            public float radius { get; set; } = 1f;

            public Vector3 box { get; set; } = Vector3.one;
        }

        [Serializable]
        public sealed class CollisionModule
        {
            public bool enabled { get; set; }

            public bool sendCollisionMessages { get; set; }

            public LayerMask collidesWith { get; set; } = -1;
        }

        [Serializable]
        public sealed class SizeOverLifetimeModule
        {
            public bool enabled { get; set; }
        }

        [Serializable]
        public sealed class ColorOverLifetimeModule
        {
            public bool enabled { get; set; }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }

            public Vector3 velocity { get; set; }

            public float remainingLifetime { get; set; }

            public float startLifetime { get; set; }

            public float startSize { get; set; }

            public Vector3 startSize3D { get; set; }

            public Color32 startColor { get; set; }

            // No size or colour over lifetime is applied: a particle keeps its start values.
            public float GetCurrentSize(ParticleSystem system) { return startSize; }

            public Vector3 GetCurrentSize3D(ParticleSystem system) { return startSize3D; }

            public Color32 GetCurrentColor(ParticleSystem system) { return startColor; }
        }

        public struct EmitParams
        {
            internal bool hasSize, hasSize3D, hasColor;
            float size;
            Vector3 size3D;
            Color32 color;

            public float startSize { get { return size; } set { size = value; hasSize = true; } }

            public Vector3 startSize3D { get { return size3D; } set { size3D = value; hasSize3D = true; } }

            public Color32 startColor { get { return color; } set { color = value; hasColor = true; } }
        }

        [NonSerialized] List<Particle> particles = new List<Particle>();
        [NonSerialized] internal readonly Dictionary<GameObject, ParticleCollisionEvent[]> collisionEvents = new Dictionary<GameObject, ParticleCollisionEvent[]>();

        public MainModule main { get; private set; } = new MainModule();

        public EmissionModule emission { get; private set; } = new EmissionModule();

        public ShapeModule shape { get; private set; } = new ShapeModule();

        public CollisionModule collision { get; private set; } = new CollisionModule();

        public SizeOverLifetimeModule sizeOverLifetime { get; private set; } = new SizeOverLifetimeModule();

        public ColorOverLifetimeModule colorOverLifetime { get; private set; } = new ColorOverLifetimeModule();

        public bool isPlaying { get; private set; }

        public bool isStopped { get { return !isPlaying; } }

        public int particleCount { get { return particles.Count; } }

        void OnEnable()
        {
            if (main.playOnAwake) Play(false);
        }

        IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };
        }

        public void Play(bool withChildren = true)
        {
            foreach (var ps in Systems(withChildren)) ps.isPlaying = true;
        }

        public void Stop(bool withChildren = true)
        {
            foreach (var ps in Systems(withChildren)) ps.isPlaying = false;
        }

        public void Clear(bool withChildren = true)
        {
            foreach (var ps in Systems(withChildren)) ps.particles.Clear();
        }

        // New particles, up to maxParticles, start at the system's place with the main module's start values (the
        // larger of two constants, a colour at random between two colours).
        public void Emit(EmitParams emitParams, int count)
        {
            var m = main;
            var size = emitParams.hasSize ? emitParams.startSize : m.startSize.constant;
            var c = m.startColor;
            for (int i = 0; i < count && particles.Count < m.maxParticles; i++)
            {
                particles.Add(new Particle
                {
                    position = m.simulationSpace == ParticleSystemSimulationSpace.World ? transform.position : Vector3.zero,
                    startLifetime = m.startLifetime.constant,
                    remainingLifetime = m.startLifetime.constant,
                    startSize = size,
                    startSize3D = emitParams.hasSize3D ? emitParams.startSize3D : new Vector3(size, size, size),
                    startColor = emitParams.hasColor ? emitParams.startColor
                        : (Color32)(c.mode == ParticleSystemGradientMode.TwoColors ? Color.Lerp(c.colorMin, c.colorMax, Random.value) : c.color)
                });
            }
        }

        public void Emit(int count) { Emit(new EmitParams(), count); }

        public int GetParticles(Particle[] particles)
        {
            int n = Math.Min(particles.Length, this.particles.Count);
            this.particles.CopyTo(0, particles, 0, n);
            return n;
        }

        // A particle set with no lifetime left is gone, as after Unity's next update.
        public void SetParticles(Particle[] particles, int size)
        {
            this.particles = particles.Take(size).Where(p => p.remainingLifetime > 0f).ToList();
        }

        public int GetCollisionEvents(GameObject go, List<ParticleCollisionEvent> collisionEvents)
        {
            collisionEvents.Clear();
            if (this.collisionEvents.TryGetValue(go, out var events)) collisionEvents.AddRange(events);
            return collisionEvents.Count;
        }
    }
}
