// Stand-in for Unity's ParticleSystem state: Play/Stop/Pause/Clear/Emit/Simulate, particle storage, ParticleSystemRenderer.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class ParticleSystem
    {
        private static readonly List<ParticleSystem> s_Systems = new List<ParticleSystem>();

        internal MainData m_Main = new MainData();
        internal EmissionData m_Emission = new EmissionData();
        internal ShapeData m_Shape = new ShapeData();
        internal CurveXYZData m_Velocity = new CurveXYZData(), m_Force = new CurveXYZData(), m_Rotation = new CurveXYZData(), m_LimitVelocity = new CurveXYZData();
        internal ColorData m_ColorOverLifetime = new ColorData(), m_ColorBySpeed = new ColorData();
        internal SizeData m_SizeOverLifetime = new SizeData();
        internal NoiseData m_Noise = new NoiseData();
        internal CollisionData m_Collision = new CollisionData();
        internal TrailData m_Trails = new TrailData();
        internal FlagData m_TextureSheet = new FlagData(), m_Lights = new FlagData(), m_SubEmitters = new FlagData();

        private readonly List<Particle> m_Particles = new List<Particle>();
        [NonSerialized] private System.Random m_Random = new System.Random();
        // Runtime state is not copied by Instantiate.
        [NonSerialized] private bool m_Playing, m_Paused, m_Emitting;
        [NonSerialized] private float m_Time, m_EmitAccumulator;
        [NonSerialized] private int m_NextBurst;

        public ParticleSystem() { lock (s_Systems) s_Systems.Add(this); }

        // Unity starts a playOnAwake system whenever it becomes active, and clears it when deactivated.
        private void OnEnable() { if (m_Main.playOnAwake && !m_Playing) Play(false); }
        private void OnDisable() => Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);

        public MainModule main => new MainModule(m_Main);
        public EmissionModule emission => new EmissionModule(m_Emission);
        public ShapeModule shape => new ShapeModule(m_Shape);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(m_Velocity);
        public ForceOverLifetimeModule forceOverLifetime => new ForceOverLifetimeModule(m_Force);
        public RotationOverLifetimeModule rotationOverLifetime => new RotationOverLifetimeModule(m_Rotation);
        public LimitVelocityOverLifetimeModule limitVelocityOverLifetime => new LimitVelocityOverLifetimeModule(m_LimitVelocity);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(m_ColorOverLifetime);
        public ColorBySpeedModule colorBySpeed => new ColorBySpeedModule(m_ColorBySpeed);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(m_SizeOverLifetime);
        public NoiseModule noise => new NoiseModule(m_Noise);
        public CollisionModule collision => new CollisionModule(m_Collision);
        public TrailModule trails => new TrailModule(m_Trails);
        public TextureSheetAnimationModule textureSheetAnimation => new TextureSheetAnimationModule(m_TextureSheet);
        public LightsModule lights => new LightsModule(m_Lights);
        public SubEmittersModule subEmitters => new SubEmittersModule(m_SubEmitters);

        public bool isPlaying => m_Playing && !m_Paused;
        public bool isPaused => m_Paused;
        public bool isStopped => !m_Playing && !m_Paused && m_Particles.Count == 0;
        public bool isEmitting => m_Playing && m_Emitting;
        public int particleCount => m_Particles.Count;
        /// <summary>
        /// The time setter only clamps negatives to zero, and m_Time is never wrapped at duration,
        /// so time and totalTime are always equal here. In Unity, time is the playback position
        /// within the current loop.
        /// </summary>
        public float time { get => m_Time; set => m_Time = Math.Max(0f, value); }
        public float totalTime => m_Time;
        public uint randomSeed { get; set; }
        public bool useAutoRandomSeed { get; set; } = true;
        /// <summary>
        /// Always true in this stub. Unity reports false when the system uses features that rule
        /// out procedural simulation, such as collision or noise.
        /// </summary>
        public bool proceduralSimulationSupported => true;
        public bool has3DParticleRotations => m_Main.startRotation3D;

        private IEnumerable<ParticleSystem> Family(bool withChildren)
        {
            yield return this;
            if (!withChildren || gameObject == null) yield break;
            foreach (var ps in gameObject.GetComponentsInChildren<ParticleSystem>(true))
                if (!ReferenceEquals(ps, this)) yield return ps;
        }

        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            foreach (var ps in Family(withChildren))
            {
                if (!ps.m_Playing && !ps.m_Paused)
                {
                    ps.m_Time = 0f; ps.m_NextBurst = 0; ps.m_EmitAccumulator = 0f;
                    if (!ps.useAutoRandomSeed) ps.m_Random = new System.Random((int)ps.randomSeed);
                }
                ps.m_Playing = true; ps.m_Paused = false; ps.m_Emitting = true;
            }
        }

        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);

        /// <summary>StopEmitting lets live particles finish; StopEmittingAndClear removes them too.</summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var ps in Family(withChildren))
            {
                ps.m_Emitting = false; ps.m_Paused = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) { ps.m_Particles.Clear(); ps.m_Playing = false; }
                else if (ps.m_Particles.Count == 0) ps.m_Playing = false;
            }
        }

        public void Pause() => Pause(true);
        public void Pause(bool withChildren) { foreach (var ps in Family(withChildren)) if (ps.m_Playing || ps.m_Particles.Count > 0) ps.m_Paused = true; }
        public void Clear() => Clear(true);
        public void Clear(bool withChildren) { foreach (var ps in Family(withChildren)) ps.m_Particles.Clear(); }
        public bool IsAlive() => IsAlive(true);

        public bool IsAlive(bool withChildren)
        {
            foreach (var ps in Family(withChildren)) if (ps.m_Emitting && ps.m_Playing || ps.m_Particles.Count > 0) return true;
            return false;
        }

        public void Emit(int count)
        {
            for (int i = 0; i < count; i++) EmitOne(default);
        }

        public void Emit(EmitParams emitParams, int count)
        {
            for (int i = 0; i < count; i++) EmitOne(emitParams);
        }

        private float Rand() => (float)m_Random.NextDouble();

        private void EmitOne(EmitParams e)
        {
            if (m_Particles.Count >= m_Main.maxParticles) return;
            float t = m_Main.duration > 0f ? (m_Time % m_Main.duration) / m_Main.duration : 0f;
            var p = new Particle
            {
                startLifetime = e.hasLifetime ? e.startLifetime : m_Main.startLifetime.Evaluate(t, Rand()),
                startSize = e.hasSize ? e.startSize : m_Main.startSize.Evaluate(t, Rand()),
                startColor = e.hasColor ? e.startColor : (Color32)m_Main.startColor.Evaluate(t, Rand()),
                rotation = m_Main.startRotation.Evaluate(t, Rand()) * 180f / (float)Math.PI,
                randomSeed = (uint)m_Random.Next(),
                axisOfRotation = new Vector3(0f, 0f, 1f),
            };
            p.startSize3D = m_Main.startSize3D
                ? new Vector3(m_Main.startSizeX.Evaluate(t, Rand()), m_Main.startSizeY.Evaluate(t, Rand()), m_Main.startSizeZ.Evaluate(t, Rand()))
                : new Vector3(p.startSize, p.startSize, p.startSize);
            p.remainingLifetime = p.startLifetime;
            // Particles start at the shape origin and move along the system's forward axis.
            var tr = transform;
            bool world = m_Main.simulationSpace == ParticleSystemSimulationSpace.World;
            // Only m_Shape.position is read. Every particle leaves the same point along the
            // forward axis, whereas Unity spreads emission over the configured shape (a cone by
            // default) with randomized directions.
            var dir = new Vector3(0f, 0f, 1f);
            if (world && tr != null) dir = tr.rotation * dir;
            var origin = m_Shape.position;
            if (world && tr != null) origin = tr.TransformPoint(origin);
            p.position = e.hasPosition ? e.position : origin;
            p.velocity = e.hasVelocity ? e.velocity : dir * m_Main.startSpeed.Evaluate(t, Rand());
            m_Particles.Add(p);
        }

        public void Simulate(float t) => Simulate(t, true, true, true);
        public void Simulate(float t, bool withChildren) => Simulate(t, withChildren, true, true);
        public void Simulate(float t, bool withChildren, bool restart) => Simulate(t, withChildren, restart, true);

        /// <summary>Advances by t (from the start when restart), leaving the system paused, as Unity does.</summary>
        public void Simulate(float t, bool withChildren, bool restart, bool fixedTimeStep)
        {
            foreach (var ps in Family(withChildren))
            {
                if (restart) { ps.m_Particles.Clear(); ps.m_Time = 0f; ps.m_NextBurst = 0; ps.m_EmitAccumulator = 0f; }
                ps.m_Playing = true; ps.m_Emitting = true;
                float step = fixedTimeStep ? Time.fixedDeltaTime : t;
                float left = t;
                while (left > 1e-6f)
                {
                    float dt = Math.Min(step, left);
                    ps.Step(dt);
                    left -= dt;
                }
                ps.m_Paused = true;
            }
        }

        /// <summary>One tick of emission (rate and bursts) and motion.</summary>
        internal void Step(float dt)
        {
            if (!m_Playing || m_Paused || dt <= 0f) return;
            dt *= m_Main.simulationSpeed;
            float prev = m_Time;
            m_Time += dt;
            float norm = m_Main.duration > 0f ? (m_Time % m_Main.duration) / m_Main.duration : 0f;

            if (m_Emitting && m_Emission.enabled)
            {
                m_EmitAccumulator += m_Emission.rateOverTime.Evaluate(norm, Rand()) * dt;
                int n = (int)m_EmitAccumulator;
                m_EmitAccumulator -= n;
                Emit(n);
                float cycleTime = m_Main.duration > 0f ? m_Time % m_Main.duration : m_Time;
                if (m_Main.loop && m_Main.duration > 0f && (int)(prev / m_Main.duration) != (int)(m_Time / m_Main.duration)) m_NextBurst = 0;
                while (m_NextBurst < m_Emission.bursts.Count && m_Emission.bursts[m_NextBurst].time <= cycleTime)
                {
                    var b = m_Emission.bursts[m_NextBurst++];
                    if (Rand() <= b.probability) Emit((int)b.count.Evaluate(norm, Rand()));
                }
            }

            // Unity's default gravity (Physics.gravity is not consulted here).
            var gravity = new Vector3(0f, -9.81f, 0f) * m_Main.gravityModifier.Evaluate(norm, Rand());
            // Motion here applies only gravity and velocity over lifetime. Force, limit velocity,
            // rotation over lifetime, noise, collision, trails, lights and sub-emitters are stored
            // but never applied, unlike in Unity.
            for (int i = m_Particles.Count - 1; i >= 0; i--)
            {
                var p = m_Particles[i];
                p.remainingLifetime -= dt;
                if (p.remainingLifetime <= 0f) { m_Particles.RemoveAt(i); continue; }
                float age = p.startLifetime > 0f ? 1f - p.remainingLifetime / p.startLifetime : 1f;
                p.velocity += gravity * dt;
                if (m_Velocity.enabled)
                    p.animatedVelocity = new Vector3(m_Velocity.x.Evaluate(age, 0.5f), m_Velocity.y.Evaluate(age, 0.5f), m_Velocity.z.Evaluate(age, 0.5f));
                p.position += (p.velocity + p.animatedVelocity) * dt;
                p.rotation += p.angularVelocity * dt;
                m_Particles[i] = p;
            }

            if (m_Emitting && !m_Main.loop && m_Time >= m_Main.duration) m_Emitting = false;
            if (!m_Emitting && m_Particles.Count == 0)
            {
                m_Playing = false;
                // The Callback stop action is not handled here. Unity calls
                // OnParticleSystemStopped on the GameObject's scripts in that case.
                if (m_Main.stopAction == ParticleSystemStopAction.Disable && gameObject != null) gameObject.SetActive(false);
                else if (m_Main.stopAction == ParticleSystemStopAction.Destroy && gameObject != null) Object.Destroy(gameObject);
            }
        }

        internal float SizeFactor(Particle p)
        {
            if (!m_SizeOverLifetime.enabled) return 1f;
            float age = p.startLifetime > 0f ? 1f - p.remainingLifetime / p.startLifetime : 1f;
            return m_SizeOverLifetime.size.Evaluate(age, 0.5f);
        }

        internal Color32 CurrentColor(Particle p)
        {
            Color c = p.startColor;
            if (!m_ColorOverLifetime.enabled) return c;
            float age = p.startLifetime > 0f ? 1f - p.remainingLifetime / p.startLifetime : 1f;
            var k = m_ColorOverLifetime.color.Evaluate(age, 0.5f);
            return new Color(c.r * k.r, c.g * k.g, c.b * k.b, c.a * k.a);
        }

        public int GetParticles(Particle[] particles) => GetParticles(particles, particles.Length, 0);
        public int GetParticles(Particle[] particles, int size) => GetParticles(particles, size, 0);

        public int GetParticles(Particle[] particles, int size, int offset)
        {
            int n = Math.Max(0, Math.Min(Math.Min(size, particles.Length), m_Particles.Count - offset));
            for (int i = 0; i < n; i++) particles[i] = m_Particles[offset + i];
            return n;
        }

        public void SetParticles(Particle[] particles) => SetParticles(particles, particles.Length, 0);
        public void SetParticles(Particle[] particles, int size) => SetParticles(particles, size, 0);

        /// <summary>Replaces the live particles; ones with no remaining lifetime are dropped.</summary>
        public void SetParticles(Particle[] particles, int size, int offset)
        {
            var kept = m_Particles.GetRange(0, Math.Min(offset, m_Particles.Count));
            for (int i = 0; i < size && i < particles.Length; i++)
                if (particles[i].remainingLifetime > 0f) kept.Add(particles[i]);
            m_Particles.Clear();
            m_Particles.AddRange(kept);
        }

        /// <summary>Player-loop hook: steps every playing system by the frame's delta time.</summary>
        internal static void UpdateAll(float deltaTime, float unscaledDeltaTime)
        {
            ParticleSystem[] all;
            lock (s_Systems)
            {
                s_Systems.RemoveAll(p => p == null);
                all = s_Systems.ToArray();
            }
            foreach (var ps in all)
            {
                if (ps.gameObject == null || !ps.gameObject.activeInHierarchy) continue;
                ps.Step(ps.m_Main.useUnscaledTime ? unscaledDeltaTime : deltaTime);
            }
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; } = ParticleSystemRenderMode.Billboard;
        public ParticleSystemRenderSpace alignment { get; set; } = ParticleSystemRenderSpace.View;
        public ParticleSystemSortMode sortMode { get; set; }
        public float sortingFudge { get; set; }
        public float minParticleSize { get; set; }
        public float maxParticleSize { get; set; } = 0.5f;
        public float lengthScale { get; set; } = 2f;
        public float velocityScale { get; set; }
        public float cameraVelocityScale { get; set; }
        public float normalDirection { get; set; } = 1f;
        public float shadowBias { get; set; }
        public Vector3 pivot { get; set; }
        public Mesh mesh { get; set; }
        public Material trailMaterial { get; set; }
        public bool enableGPUInstancing { get; set; } = true;
        public bool allowRoll { get; set; } = true;
        private Mesh[] m_Meshes = new Mesh[0];
        public int meshCount => m_Meshes.Length;
        public void SetMeshes(Mesh[] meshes) => m_Meshes = meshes == null ? new Mesh[0] : (Mesh[])meshes.Clone();
        public int GetMeshes(Mesh[] meshes) { int n = Math.Min(meshes.Length, m_Meshes.Length); Array.Copy(m_Meshes, meshes, n); return n; }
    }
}
