// Stand-in for Unity's ParticleSystem: modules as views that write into the system, MinMaxCurve/Gradient, play state and a simple CPU simulation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }
    public enum ParticleSystemStopAction { None, Disable, Destroy, Callback }
    public enum ParticleSystemCullingMode { Automatic, PauseAndCatchup, Pause, AlwaysSimulate }
    public enum ParticleSystemEmitterVelocityMode { Transform, Rigidbody, Custom }
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, ConeVolume = 7, Circle = 10, SingleSidedEdge = 12, MeshRenderer = 13, SkinnedMeshRenderer = 14, BoxShell = 15, BoxEdge = 16, Donut = 17, Rectangle = 18, Sprite = 19, SpriteRenderer = 20 }
    public enum ParticleSystemCollisionType { Planes, World }
    public enum ParticleSystemCollisionMode { Collision3D, Collision2D }
    public enum ParticleSystemCollisionQuality { High, Medium, Low }
    public enum ParticleSystemRenderMode { Billboard, Stretch, HorizontalBillboard, VerticalBillboard, Mesh, None }
    public enum ParticleSystemRenderSpace { View, World, Local, Facing, Velocity }
    public enum ParticleSystemSortMode { None, Distance, OldestInFront, YoungestInFront, Depth }

    public partial class ParticleSystem : Component
    {
        // ---- value types ----

        [Serializable]
        public struct MinMaxCurve
        {
            private ParticleSystemCurveMode m_Mode;
            private float m_CurveMultiplier, m_ConstantMin, m_ConstantMax;
            private AnimationCurve m_CurveMin, m_CurveMax;

            public MinMaxCurve(float constant) { m_Mode = ParticleSystemCurveMode.Constant; m_CurveMultiplier = 0f; m_ConstantMin = 0f; m_ConstantMax = constant; m_CurveMin = null; m_CurveMax = null; }
            public MinMaxCurve(float min, float max) : this(max) { m_Mode = ParticleSystemCurveMode.TwoConstants; m_ConstantMin = min; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this(0f) { m_Mode = ParticleSystemCurveMode.Curve; m_CurveMultiplier = multiplier; m_CurveMax = curve; }
            public MinMaxCurve(float multiplier, AnimationCurve min, AnimationCurve max) : this(0f) { m_Mode = ParticleSystemCurveMode.TwoCurves; m_CurveMultiplier = multiplier; m_CurveMin = min; m_CurveMax = max; }

            public ParticleSystemCurveMode mode { get => m_Mode; set => m_Mode = value; }
            public float constant { get => m_ConstantMax; set => m_ConstantMax = value; }
            public float constantMin { get => m_ConstantMin; set => m_ConstantMin = value; }
            public float constantMax { get => m_ConstantMax; set => m_ConstantMax = value; }
            public float curveMultiplier { get => m_CurveMultiplier; set => m_CurveMultiplier = value; }
            public AnimationCurve curve { get => m_CurveMax; set => m_CurveMax = value; }
            public AnimationCurve curveMin { get => m_CurveMin; set => m_CurveMin = value; }
            public AnimationCurve curveMax { get => m_CurveMax; set => m_CurveMax = value; }

            public float Evaluate(float time) => Evaluate(time, 1f);

            /// <summary>
            /// Unlike Unity, this stub never throws for a missing curve: a null curve counts as 0
            /// here, where Unity throws a NullReferenceException. Unity blends with Mathf.Lerp,
            /// which clamps lerpFactor to 0..1. This stub's plain arithmetic does not clamp, so in
            /// TwoConstants or TwoCurves mode a factor outside that range extrapolates: with min 2,
            /// max 4 and lerpFactor 1.5, the stub gives 5 where Unity gives 4.
            /// </summary>
            public float Evaluate(float time, float lerpFactor)
            {
                switch (m_Mode)
                {
                    case ParticleSystemCurveMode.Constant: return m_ConstantMax;
                    case ParticleSystemCurveMode.TwoConstants: return m_ConstantMin + (m_ConstantMax - m_ConstantMin) * lerpFactor;
                    case ParticleSystemCurveMode.Curve: return (m_CurveMax != null ? m_CurveMax.Evaluate(time) : 0f) * m_CurveMultiplier;
                    default:
                        float a = m_CurveMin != null ? m_CurveMin.Evaluate(time) : 0f, b = m_CurveMax != null ? m_CurveMax.Evaluate(time) : 0f;
                        return (a + (b - a) * lerpFactor) * m_CurveMultiplier;
                }
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        [Serializable]
        public struct MinMaxGradient
        {
            private ParticleSystemGradientMode m_Mode;
            private Color m_ColorMin, m_ColorMax;
            private Gradient m_GradientMin, m_GradientMax;

            public MinMaxGradient(Color color) { m_Mode = ParticleSystemGradientMode.Color; m_ColorMin = default; m_ColorMax = color; m_GradientMin = null; m_GradientMax = null; }
            public MinMaxGradient(Color min, Color max) : this(max) { m_Mode = ParticleSystemGradientMode.TwoColors; m_ColorMin = min; }
            public MinMaxGradient(Gradient gradient) : this(default(Color)) { m_Mode = ParticleSystemGradientMode.Gradient; m_GradientMax = gradient; }
            public MinMaxGradient(Gradient min, Gradient max) : this(default(Color)) { m_Mode = ParticleSystemGradientMode.TwoGradients; m_GradientMin = min; m_GradientMax = max; }

            public ParticleSystemGradientMode mode { get => m_Mode; set => m_Mode = value; }
            public Color color { get => m_ColorMax; set => m_ColorMax = value; }
            public Color colorMin { get => m_ColorMin; set => m_ColorMin = value; }
            public Color colorMax { get => m_ColorMax; set => m_ColorMax = value; }
            public Gradient gradient { get => m_GradientMax; set => m_GradientMax = value; }
            public Gradient gradientMin { get => m_GradientMin; set => m_GradientMin = value; }
            public Gradient gradientMax { get => m_GradientMax; set => m_GradientMax = value; }

            public Color Evaluate(float time) => Evaluate(time, 1f);

            /// <summary>
            /// Unlike Unity, this stub returns opaque white for a null gradient, where Unity throws
            /// a NullReferenceException. RandomColor mode here samples the gradient at time, while
            /// Unity samples it at lerpFactor. So with lerpFactor 0.2 and time 0.9, the stub
            /// returns the colour at 0.9 and Unity the colour at 0.2. Color.Lerp clamps lerpFactor
            /// as in Unity.
            /// </summary>
            public Color Evaluate(float time, float lerpFactor)
            {
                switch (m_Mode)
                {
                    case ParticleSystemGradientMode.Color: return m_ColorMax;
                    case ParticleSystemGradientMode.TwoColors: return Color.Lerp(m_ColorMin, m_ColorMax, lerpFactor);
                    case ParticleSystemGradientMode.Gradient: case ParticleSystemGradientMode.RandomColor: return m_GradientMax != null ? m_GradientMax.Evaluate(time) : new Color(1f, 1f, 1f, 1f);
                    default:
                        var a = m_GradientMin != null ? m_GradientMin.Evaluate(time) : new Color(1f, 1f, 1f, 1f);
                        var b = m_GradientMax != null ? m_GradientMax.Evaluate(time) : new Color(1f, 1f, 1f, 1f);
                        return Color.Lerp(a, b, lerpFactor);
                }
            }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        public struct Burst
        {
            public float time { get; set; }
            public MinMaxCurve count { get; set; }
            public short minCount { get => (short)count.constantMin; set { var c = count; c.constantMin = value; count = c; } }
            public short maxCount { get => (short)count.constantMax; set { var c = count; c.constantMax = value; count = c; } }
            public int cycleCount { get; set; }
            public float repeatInterval { get; set; }
            public float probability { get; set; }
            public Burst(float time, short count) : this() { this.time = time; this.count = count; cycleCount = 1; probability = 1f; }
            public Burst(float time, MinMaxCurve count) : this() { this.time = time; this.count = count; cycleCount = 1; probability = 1f; }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public Vector3 animatedVelocity { get; internal set; }
            public Vector3 totalVelocity => velocity + animatedVelocity;
            public float remainingLifetime { get; set; }
            public float startLifetime { get; set; }
            public float startSize { get; set; }
            public Vector3 startSize3D { get; set; }
            public Color32 startColor { get; set; }
            public float rotation { get; set; }
            public Vector3 rotation3D { get; set; }
            public float angularVelocity { get; set; }
            public Vector3 angularVelocity3D { get; set; }
            public Vector3 axisOfRotation { get; set; }
            public uint randomSeed { get; set; }
            public float GetCurrentSize(ParticleSystem system) => startSize * system.SizeFactor(this);
            public Vector3 GetCurrentSize3D(ParticleSystem system) => startSize3D * system.SizeFactor(this);
            public Color32 GetCurrentColor(ParticleSystem system) => system.CurrentColor(this);
        }

        public struct EmitParams
        {
            internal bool hasPosition, hasVelocity, hasLifetime, hasSize, hasColor;
            private Vector3 m_Position, m_Velocity; private float m_Lifetime, m_Size; private Color32 m_Color;
            public Vector3 position { get => m_Position; set { m_Position = value; hasPosition = true; } }
            public Vector3 velocity { get => m_Velocity; set { m_Velocity = value; hasVelocity = true; } }
            public float startLifetime { get => m_Lifetime; set { m_Lifetime = value; hasLifetime = true; } }
            public float startSize { get => m_Size; set { m_Size = value; hasSize = true; } }
            public Color32 startColor { get => m_Color; set { m_Color = value; hasColor = true; } }
            public bool applyShapeToPosition { get; set; }
            public void ResetPosition() => hasPosition = false;
            public void ResetVelocity() => hasVelocity = false;
        }

        // ---- module data (the modules below are views onto these) ----

        [Serializable]
        internal sealed class MainData
        {
            public float duration = 5f;
            public bool loop = true, prewarm, playOnAwake = true, startSize3D, startRotation3D;
            public MinMaxCurve startDelay = 0f, startLifetime = 5f, startSpeed = 5f, startSize = 1f, startSizeX = 1f, startSizeY = 1f, startSizeZ = 1f;
            public MinMaxCurve startRotation = 0f, startRotationX = 0f, startRotationY = 0f, startRotationZ = 0f, gravityModifier = 0f;
            public MinMaxGradient startColor = new Color(1f, 1f, 1f, 1f);
            public float flipRotation, simulationSpeed = 1f;
            public ParticleSystemSimulationSpace simulationSpace = ParticleSystemSimulationSpace.Local;
            public Transform customSimulationSpace;
            public ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
            public bool useUnscaledTime;
            public int maxParticles = 1000;
            public ParticleSystemStopAction stopAction;
            public ParticleSystemCullingMode cullingMode;
            public ParticleSystemEmitterVelocityMode emitterVelocityMode;
        }

        [Serializable]
        internal sealed class EmissionData
        {
            public bool enabled = true;
            public MinMaxCurve rateOverTime = 10f, rateOverDistance = 0f;
            public List<Burst> bursts = new List<Burst>();
        }

        [Serializable]
        internal sealed class ShapeData
        {
            public bool enabled = true;
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public float radius = 1f, angle = 25f, arc = 360f, length = 5f, radiusThickness = 1f, donutRadius = 0.2f, randomDirectionAmount, sphericalDirectionAmount, randomPositionAmount, normalOffset;
            public Vector3 position, rotation, scale = new Vector3(1f, 1f, 1f), boxThickness;
            public Mesh mesh; public MeshRenderer meshRenderer; public SkinnedMeshRenderer skinnedMeshRenderer; public Sprite sprite;
            public bool alignToDirection, useMeshColors = true;
            public int meshMaterialIndex;
        }

        [Serializable]
        internal sealed class CurveXYZData
        {
            public bool enabled;
            public MinMaxCurve x = 0f, y = 0f, z = 0f, speedModifier = 1f, orbitalX = 0f, orbitalY = 0f, orbitalZ = 0f, radial = 0f;
            public bool separateAxes;
            public ParticleSystemSimulationSpace space = ParticleSystemSimulationSpace.Local;
        }

        [Serializable]
        internal sealed class ColorData
        {
            public bool enabled;
            public MinMaxGradient color = new Color(1f, 1f, 1f, 1f);
            public Vector2 range = new Vector2(0f, 1f);
        }

        [Serializable]
        internal sealed class SizeData
        {
            public bool enabled, separateAxes;
            public MinMaxCurve size = 1f, x = 1f, y = 1f, z = 1f;
            public float sizeMultiplier = 1f;
        }

        [Serializable]
        internal sealed class NoiseData
        {
            public bool enabled, separateAxes, damping = true;
            public MinMaxCurve strength = 1f, strengthX = 1f, strengthY = 1f, strengthZ = 1f, scrollSpeed = 0f;
            public float frequency = 0.5f;
            public int octaveCount = 1;
        }

        [Serializable]
        internal sealed class CollisionData
        {
            public bool enabled, sendCollisionMessages, enableDynamicColliders = true;
            public ParticleSystemCollisionType type = ParticleSystemCollisionType.Planes;
            public ParticleSystemCollisionMode mode;
            public ParticleSystemCollisionQuality quality;
            public MinMaxCurve dampen = 0f, bounce = 1f, lifetimeLoss = 0f;
            public float minKillSpeed, maxKillSpeed = 10000f, radiusScale = 1f;
            public LayerMask collidesWith = -1;
            public List<Transform> planes = new List<Transform>();
        }

        [Serializable]
        internal sealed class TrailData
        {
            public bool enabled, worldSpace, dieWithParticles = true, inheritParticleColor = true;
            public float ratio = 1f, minVertexDistance = 0.2f;
            public MinMaxCurve lifetime = 1f, widthOverTrail = 1f;
            public MinMaxGradient colorOverLifetime = new Color(1f, 1f, 1f, 1f), colorOverTrail = new Color(1f, 1f, 1f, 1f);
        }

        [Serializable]
        internal sealed class FlagData
        {
            public bool enabled;
        }

        // ---- module views ----

        public struct MainModule
        {
            internal MainData d;
            internal MainModule(MainData d) { this.d = d; }
            public float duration { get => d.duration; set => d.duration = value; }
            public bool loop { get => d.loop; set => d.loop = value; }
            public bool prewarm { get => d.prewarm; set => d.prewarm = value; }
            public bool playOnAwake { get => d.playOnAwake; set => d.playOnAwake = value; }
            public MinMaxCurve startDelay { get => d.startDelay; set => d.startDelay = value; }
            /// <summary>
            /// Every ...Multiplier property in this stub reads and writes only the constant, which
            /// is the max constant, whatever the curve mode is. In Unity, in Curve and TwoCurves
            /// modes the multiplier is the curve multiplier that scales the curves. Here, setting
            /// startLifetimeMultiplier on a curve-mode value changes nothing that Evaluate returns
            /// in that mode.
            /// </summary>
            public float startDelayMultiplier { get => d.startDelay.constant; set => d.startDelay.constant = value; }
            public MinMaxCurve startLifetime { get => d.startLifetime; set => d.startLifetime = value; }
            public float startLifetimeMultiplier { get => d.startLifetime.constant; set => d.startLifetime.constant = value; }
            public MinMaxCurve startSpeed { get => d.startSpeed; set => d.startSpeed = value; }
            public float startSpeedMultiplier { get => d.startSpeed.constant; set => d.startSpeed.constant = value; }
            public bool startSize3D { get => d.startSize3D; set => d.startSize3D = value; }
            public MinMaxCurve startSize { get => d.startSize; set => d.startSize = value; }
            public float startSizeMultiplier { get => d.startSize.constant; set => d.startSize.constant = value; }
            public MinMaxCurve startSizeX { get => d.startSizeX; set => d.startSizeX = value; }
            public MinMaxCurve startSizeY { get => d.startSizeY; set => d.startSizeY = value; }
            public MinMaxCurve startSizeZ { get => d.startSizeZ; set => d.startSizeZ = value; }
            public float startSizeXMultiplier { get => d.startSizeX.constant; set => d.startSizeX.constant = value; }
            public float startSizeYMultiplier { get => d.startSizeY.constant; set => d.startSizeY.constant = value; }
            public float startSizeZMultiplier { get => d.startSizeZ.constant; set => d.startSizeZ.constant = value; }
            public bool startRotation3D { get => d.startRotation3D; set => d.startRotation3D = value; }
            public MinMaxCurve startRotation { get => d.startRotation; set => d.startRotation = value; }
            public MinMaxCurve startRotationX { get => d.startRotationX; set => d.startRotationX = value; }
            public MinMaxCurve startRotationY { get => d.startRotationY; set => d.startRotationY = value; }
            public MinMaxCurve startRotationZ { get => d.startRotationZ; set => d.startRotationZ = value; }
            public float startRotationMultiplier { get => d.startRotation.constant; set => d.startRotation.constant = value; }
            public float flipRotation { get => d.flipRotation; set => d.flipRotation = value; }
            public MinMaxGradient startColor { get => d.startColor; set => d.startColor = value; }
            public MinMaxCurve gravityModifier { get => d.gravityModifier; set => d.gravityModifier = value; }
            public float gravityModifierMultiplier { get => d.gravityModifier.constant; set => d.gravityModifier.constant = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => d.simulationSpace; set => d.simulationSpace = value; }
            public Transform customSimulationSpace { get => d.customSimulationSpace; set => d.customSimulationSpace = value; }
            public float simulationSpeed { get => d.simulationSpeed; set => d.simulationSpeed = value; }
            public bool useUnscaledTime { get => d.useUnscaledTime; set => d.useUnscaledTime = value; }
            public ParticleSystemScalingMode scalingMode { get => d.scalingMode; set => d.scalingMode = value; }
            public int maxParticles { get => d.maxParticles; set => d.maxParticles = value; }
            public ParticleSystemStopAction stopAction { get => d.stopAction; set => d.stopAction = value; }
            public ParticleSystemCullingMode cullingMode { get => d.cullingMode; set => d.cullingMode = value; }
            public ParticleSystemEmitterVelocityMode emitterVelocityMode { get => d.emitterVelocityMode; set => d.emitterVelocityMode = value; }
        }

        public struct EmissionModule
        {
            internal EmissionData d;
            internal EmissionModule(EmissionData d) { this.d = d; }
            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public MinMaxCurve rateOverTime { get => d.rateOverTime; set => d.rateOverTime = value; }
            public float rateOverTimeMultiplier { get => d.rateOverTime.constant; set => d.rateOverTime.constant = value; }
            public MinMaxCurve rateOverDistance { get => d.rateOverDistance; set => d.rateOverDistance = value; }
            public float rateOverDistanceMultiplier { get => d.rateOverDistance.constant; set => d.rateOverDistance.constant = value; }
            public int burstCount { get => d.bursts.Count; set { while (d.bursts.Count > value) d.bursts.RemoveAt(d.bursts.Count - 1); while (d.bursts.Count < value) d.bursts.Add(new Burst(0f, 30)); } }
            public void SetBursts(Burst[] bursts) { d.bursts.Clear(); d.bursts.AddRange(bursts); }
            public void SetBursts(Burst[] bursts, int size) { d.bursts.Clear(); for (int i = 0; i < size; i++) d.bursts.Add(bursts[i]); }
            public int GetBursts(Burst[] bursts) { int n = Math.Min(bursts.Length, d.bursts.Count); d.bursts.CopyTo(0, bursts, 0, n); return n; }
            public void SetBurst(int index, Burst burst) => d.bursts[index] = burst;
            public Burst GetBurst(int index) => d.bursts[index];
        }

        public struct ShapeModule
        {
            internal ShapeData d;
            internal ShapeModule(ShapeData d) { this.d = d; }
            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public ParticleSystemShapeType shapeType { get => d.shapeType; set => d.shapeType = value; }
            public float radius { get => d.radius; set => d.radius = value; }
            public float radiusThickness { get => d.radiusThickness; set => d.radiusThickness = value; }
            public float angle { get => d.angle; set => d.angle = value; }
            public float arc { get => d.arc; set => d.arc = value; }
            public float length { get => d.length; set => d.length = value; }
            public float donutRadius { get => d.donutRadius; set => d.donutRadius = value; }
            public Vector3 position { get => d.position; set => d.position = value; }
            public Vector3 rotation { get => d.rotation; set => d.rotation = value; }
            public Vector3 scale { get => d.scale; set => d.scale = value; }
            public Vector3 boxThickness { get => d.boxThickness; set => d.boxThickness = value; }
            public Mesh mesh { get => d.mesh; set => d.mesh = value; }
            public MeshRenderer meshRenderer { get => d.meshRenderer; set => d.meshRenderer = value; }
            public SkinnedMeshRenderer skinnedMeshRenderer { get => d.skinnedMeshRenderer; set => d.skinnedMeshRenderer = value; }
            public Sprite sprite { get => d.sprite; set => d.sprite = value; }
            public int meshMaterialIndex { get => d.meshMaterialIndex; set => d.meshMaterialIndex = value; }
            public bool useMeshColors { get => d.useMeshColors; set => d.useMeshColors = value; }
            public bool alignToDirection { get => d.alignToDirection; set => d.alignToDirection = value; }
            public float randomDirectionAmount { get => d.randomDirectionAmount; set => d.randomDirectionAmount = value; }
            public float sphericalDirectionAmount { get => d.sphericalDirectionAmount; set => d.sphericalDirectionAmount = value; }
            public float randomPositionAmount { get => d.randomPositionAmount; set => d.randomPositionAmount = value; }
            public float normalOffset { get => d.normalOffset; set => d.normalOffset = value; }
        }

        public struct VelocityOverLifetimeModule
        {
            internal CurveXYZData d;
            internal VelocityOverLifetimeModule(CurveXYZData d) { this.d = d; }
            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public MinMaxCurve x { get => d.x; set => d.x = value; }
            public MinMaxCurve y { get => d.y; set => d.y = value; }
            public MinMaxCurve z { get => d.z; set => d.z = value; }
            public float xMultiplier { get => d.x.constant; set => d.x.constant = value; }
            public float yMultiplier { get => d.y.constant; set => d.y.constant = value; }
            public float zMultiplier { get => d.z.constant; set => d.z.constant = value; }
            public MinMaxCurve orbitalX { get => d.orbitalX; set => d.orbitalX = value; }
            public MinMaxCurve orbitalY { get => d.orbitalY; set => d.orbitalY = value; }
            public MinMaxCurve orbitalZ { get => d.orbitalZ; set => d.orbitalZ = value; }
            public MinMaxCurve radial { get => d.radial; set => d.radial = value; }
            public MinMaxCurve speedModifier { get => d.speedModifier; set => d.speedModifier = value; }
            public float speedModifierMultiplier { get => d.speedModifier.constant; set => d.speedModifier.constant = value; }
            public ParticleSystemSimulationSpace space { get => d.space; set => d.space = value; }
        }

        public struct ForceOverLifetimeModule
        {
            internal CurveXYZData d;
            internal ForceOverLifetimeModule(CurveXYZData d) { this.d = d; }
            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public MinMaxCurve x { get => d.x; set => d.x = value; }
            public MinMaxCurve y { get => d.y; set => d.y = value; }
            public MinMaxCurve z { get => d.z; set => d.z = value; }
            public ParticleSystemSimulationSpace space { get => d.space; set => d.space = value; }
        }

        public struct RotationOverLifetimeModule
        {
            internal CurveXYZData d;
            internal RotationOverLifetimeModule(CurveXYZData d) { this.d = d; }
            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public bool separateAxes { get => d.separateAxes; set => d.separateAxes = value; }
            public MinMaxCurve x { get => d.x; set => d.x = value; }
            public MinMaxCurve y { get => d.y; set => d.y = value; }
            public MinMaxCurve z { get => d.z; set => d.z = value; }
        }

        public struct LimitVelocityOverLifetimeModule
        {
            internal CurveXYZData d;
            internal LimitVelocityOverLifetimeModule(CurveXYZData d) { this.d = d; }
            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public MinMaxCurve limit { get => d.speedModifier; set => d.speedModifier = value; }
            public float dampen { get => d.radial.constant; set => d.radial.constant = value; }
        }

        public struct ColorOverLifetimeModule
        {
            internal ColorData d;
            internal ColorOverLifetimeModule(ColorData d) { this.d = d; }
            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public MinMaxGradient color { get => d.color; set => d.color = value; }
        }

        public struct ColorBySpeedModule
        {
            internal ColorData d;
            internal ColorBySpeedModule(ColorData d) { this.d = d; }
            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public MinMaxGradient color { get => d.color; set => d.color = value; }
            public Vector2 range { get => d.range; set => d.range = value; }
        }

        public struct SizeOverLifetimeModule
        {
            internal SizeData d;
            internal SizeOverLifetimeModule(SizeData d) { this.d = d; }
            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public bool separateAxes { get => d.separateAxes; set => d.separateAxes = value; }
            public MinMaxCurve size { get => d.size; set => d.size = value; }
            public float sizeMultiplier { get => d.sizeMultiplier; set => d.sizeMultiplier = value; }
            public MinMaxCurve x { get => d.x; set => d.x = value; }
            public MinMaxCurve y { get => d.y; set => d.y = value; }
            public MinMaxCurve z { get => d.z; set => d.z = value; }
        }

        public struct NoiseModule
        {
            internal NoiseData d;
            internal NoiseModule(NoiseData d) { this.d = d; }
            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public bool separateAxes { get => d.separateAxes; set => d.separateAxes = value; }
            public MinMaxCurve strength { get => d.strength; set => d.strength = value; }
            public float strengthMultiplier { get => d.strength.constant; set => d.strength.constant = value; }
            public MinMaxCurve strengthX { get => d.strengthX; set => d.strengthX = value; }
            public MinMaxCurve strengthY { get => d.strengthY; set => d.strengthY = value; }
            public MinMaxCurve strengthZ { get => d.strengthZ; set => d.strengthZ = value; }
            public float frequency { get => d.frequency; set => d.frequency = value; }
            public bool damping { get => d.damping; set => d.damping = value; }
            public int octaveCount { get => d.octaveCount; set => d.octaveCount = value; }
            public MinMaxCurve scrollSpeed { get => d.scrollSpeed; set => d.scrollSpeed = value; }
        }

        public struct CollisionModule
        {
            internal CollisionData d;
            internal CollisionModule(CollisionData d) { this.d = d; }
            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public ParticleSystemCollisionType type { get => d.type; set => d.type = value; }
            public ParticleSystemCollisionMode mode { get => d.mode; set => d.mode = value; }
            public ParticleSystemCollisionQuality quality { get => d.quality; set => d.quality = value; }
            public MinMaxCurve dampen { get => d.dampen; set => d.dampen = value; }
            public MinMaxCurve bounce { get => d.bounce; set => d.bounce = value; }
            public MinMaxCurve lifetimeLoss { get => d.lifetimeLoss; set => d.lifetimeLoss = value; }
            public float minKillSpeed { get => d.minKillSpeed; set => d.minKillSpeed = value; }
            public float maxKillSpeed { get => d.maxKillSpeed; set => d.maxKillSpeed = value; }
            public float radiusScale { get => d.radiusScale; set => d.radiusScale = value; }
            public LayerMask collidesWith { get => d.collidesWith; set => d.collidesWith = value; }
            public bool sendCollisionMessages { get => d.sendCollisionMessages; set => d.sendCollisionMessages = value; }
            public bool enableDynamicColliders { get => d.enableDynamicColliders; set => d.enableDynamicColliders = value; }
            public int planeCount => d.planes.Count;
            public int maxPlaneCount => int.MaxValue;

            public void SetPlane(int index, Transform transform)
            {
                while (d.planes.Count <= index) d.planes.Add(null);
                d.planes[index] = transform;
            }

            public Transform GetPlane(int index) => index >= 0 && index < d.planes.Count ? d.planes[index] : null;
            public void AddPlane(Transform transform) => d.planes.Add(transform);
            public void RemovePlane(int index) => d.planes.RemoveAt(index);
            public void RemovePlane(Transform transform) => d.planes.Remove(transform);
        }

        public struct TrailModule
        {
            internal TrailData d;
            internal TrailModule(TrailData d) { this.d = d; }
            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public float ratio { get => d.ratio; set => d.ratio = value; }
            public MinMaxCurve lifetime { get => d.lifetime; set => d.lifetime = value; }
            public float minVertexDistance { get => d.minVertexDistance; set => d.minVertexDistance = value; }
            public bool worldSpace { get => d.worldSpace; set => d.worldSpace = value; }
            public bool dieWithParticles { get => d.dieWithParticles; set => d.dieWithParticles = value; }
            public bool inheritParticleColor { get => d.inheritParticleColor; set => d.inheritParticleColor = value; }
            public MinMaxGradient colorOverLifetime { get => d.colorOverLifetime; set => d.colorOverLifetime = value; }
            public MinMaxCurve widthOverTrail { get => d.widthOverTrail; set => d.widthOverTrail = value; }
            public MinMaxGradient colorOverTrail { get => d.colorOverTrail; set => d.colorOverTrail = value; }
        }

        public struct TextureSheetAnimationModule
        {
            internal FlagData d;
            internal TextureSheetAnimationModule(FlagData d) { this.d = d; }
            public bool enabled { get => d.enabled; set => d.enabled = value; }
        }

        public struct LightsModule
        {
            internal FlagData d;
            internal LightsModule(FlagData d) { this.d = d; }
            public bool enabled { get => d.enabled; set => d.enabled = value; }
        }

        public struct SubEmittersModule
        {
            internal FlagData d;
            internal SubEmittersModule(FlagData d) { this.d = d; }
            public bool enabled { get => d.enabled; set => d.enabled = value; }
            /// <summary>
            /// Always 0 in this stub. Unity returns the number of sub-emitters set on the module.
            /// </summary>
            public int subEmittersCount => 0;
        }
    }
}
