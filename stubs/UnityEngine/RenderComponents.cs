// Stand-in for Unity's renderer components: Renderer kinds, MeshFilter, Light, ReflectionProbe, LODGroup, OcclusionPortal.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MotionVectorGenerationMode { Camera, Object, ForceNoMotion }
    public enum SkinQuality { Auto = 0, Bone1 = 1, Bone2 = 2, Bone4 = 4 }
    public enum LineAlignment { View, TransformZ }
    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3, Rectangle = 3, Disc = 4 }
    public enum LightShadows { None, Hard, Soft }
    public enum LightRenderMode { Auto, ForcePixel, ForceVertex }
    public enum LightmapBakeType { Realtime = 4, Baked = 2, Mixed = 1 }
    public enum LODFadeMode { None, CrossFade, SpeedTree }

    internal static class RenderMath
    {
        /// <summary>Parent chain of TRS matrices (Transform's localToWorldMatrix).</summary>
        internal static Matrix4x4 LocalToWorld(Transform t)
        {
            if (t == null) return Matrix4x4.identity;
            var local = Matrix4x4.TRS(t.localPosition, t.localRotation, t.localScale);
            return t.parent == null ? local : LocalToWorld(t.parent) * local;
        }
    }

    public class Renderer : Component, ICloneTarget
    {
        private Material[] m_SharedMaterials = new Material[0];
        private readonly HashSet<Material> m_Instances = new HashSet<Material>();
        private MaterialPropertyBlock m_Block;

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public bool forceRenderingOff { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public uint renderingLayerMask { get; set; } = 1;
        public int rendererPriority { get; set; }
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
        public Transform probeAnchor { get; set; }
        public MotionVectorGenerationMode motionVectorGenerationMode { get; set; } = MotionVectorGenerationMode.Object;
        public bool allowOcclusionWhenDynamic { get; set; } = true;
        public bool staticShadowCaster { get; set; }
        public int lightmapIndex { get; set; } = -1;
        public Vector4 lightmapScaleOffset { get; set; } = new Vector4(1f, 1f, 0f, 0f);
        public bool isPartOfStaticBatch { get; internal set; }

        /// <summary>Rendered this frame: enabled, active and not forced off (no real culling here).</summary>
        public bool isVisible => enabled && !forceRenderingOff && gameObject != null && gameObject.activeInHierarchy;

        public Matrix4x4 localToWorldMatrix => RenderMath.LocalToWorld(transform);
        public Matrix4x4 worldToLocalMatrix => RenderMath.LocalToWorld(transform).inverse;

        public Material sharedMaterial
        {
            get => m_SharedMaterials.Length > 0 ? m_SharedMaterials[0] : null;
            set
            {
                if (m_SharedMaterials.Length == 0) m_SharedMaterials = new Material[1];
                m_SharedMaterials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_SharedMaterials.Clone();
            set => m_SharedMaterials = value == null ? new Material[0] : (Material[])value.Clone();
        }

        /// <summary>First access copies the shared material into an instance owned by this renderer.</summary>
        public Material material
        {
            get
            {
                if (m_SharedMaterials.Length == 0) return null;
                m_SharedMaterials[0] = Instantiate(m_SharedMaterials[0]);
                return m_SharedMaterials[0];
            }
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_SharedMaterials.Length; i++) m_SharedMaterials[i] = Instantiate(m_SharedMaterials[i]);
                return (Material[])m_SharedMaterials.Clone();
            }
            set => sharedMaterials = value;
        }

        private Material Instantiate(Material m)
        {
            if (m == null || m_Instances.Contains(m)) return m;
            var inst = new Material(m) { name = m.name + " (Instance)" };
            m_Instances.Add(inst);
            return inst;
        }

        public void GetSharedMaterials(List<Material> m) { m.Clear(); m.AddRange(m_SharedMaterials); }
        public void GetMaterials(List<Material> m) { m.Clear(); m.AddRange(materials); }
        public void SetSharedMaterials(List<Material> m) => sharedMaterials = m.ToArray();
        public void SetMaterials(List<Material> m) => sharedMaterials = m.ToArray();

        void ICloneTarget.OnCloned(Object original)
        {
            var b = ((Renderer)original).m_Block;
            m_Block = null;
            if (b != null) SetPropertyBlock(b);
        }

        public bool HasPropertyBlock() => m_Block != null && !m_Block.isEmpty;

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            if (m_Block == null) dest.Clear();
            else dest.props.CopyFrom(m_Block.props);
        }

        /// <summary>
        /// The material index is ignored in this stub, and the call reads the one renderer-wide
        /// block, unlike Unity, which keeps a separate property block per material slot.
        /// </summary>
        public void GetPropertyBlock(MaterialPropertyBlock dest, int materialIndex) => GetPropertyBlock(dest);

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) { m_Block = null; return; }
            m_Block = new MaterialPropertyBlock();
            m_Block.props.CopyFrom(properties.props);
        }

        /// <summary>
        /// The material index is ignored in this stub, so the block replaces the renderer-wide one,
        /// unlike Unity, which stores it for that material slot only.
        /// </summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex) => SetPropertyBlock(properties);

        /// <summary>Mesh-space bounds of what this renderer draws.</summary>
        protected virtual Bounds GetLocalBounds() => default;

        /// <summary>
        /// The setter is empty in this stub, so assigned bounds are dropped and the getter keeps
        /// deriving them from GetLocalBounds, unlike Unity, which lets a set value override the
        /// computed local bounds. SkinnedMeshRenderer is the only class here that stores a set
        /// value.
        /// </summary>
        public virtual Bounds localBounds { get => GetLocalBounds(); set { } }

        /// <summary>World-space AABB: the local bounds' corners through the transform.</summary>
        public Bounds bounds
        {
            get
            {
                var lb = localBounds;
                if (transform == null) return lb;
                return TransformBounds(RenderMath.LocalToWorld(transform), lb);
            }
        }

        internal static Bounds TransformBounds(Matrix4x4 m, Bounds b)
        {
            var c = b.center; var e = b.extents;
            var result = new Bounds(m.MultiplyPoint3x4(c), new Vector3(0f, 0f, 0f));
            for (int i = 0; i < 8; i++)
            {
                var p = new Vector3(c.x + ((i & 1) == 0 ? -e.x : e.x), c.y + ((i & 2) == 0 ? -e.y : e.y), c.z + ((i & 4) == 0 ? -e.z : e.z));
                result.Encapsulate(m.MultiplyPoint3x4(p));
            }
            return result;
        }
    }

    public class MeshFilter : Component
    {
        private Mesh m_Mesh;
        private bool m_Owned;

        public Mesh sharedMesh { get => m_Mesh; set { m_Mesh = value; m_Owned = false; } }

        /// <summary>First access copies the shared mesh into an instance owned by this filter.</summary>
        public Mesh mesh
        {
            get
            {
                if (m_Mesh != null && !m_Owned)
                {
                    var copy = m_Mesh.CloneData();
                    copy.name = m_Mesh.name + " Instance";
                    m_Mesh = copy;
                    m_Owned = true;
                }
                return m_Mesh;
            }
            set { m_Mesh = value; m_Owned = true; }
        }
    }

    public class MeshRenderer : Renderer
    {
        public Mesh additionalVertexStreams { get; set; }
        public Mesh enlightenVertexStream { get; set; }
        /// <summary>
        /// This always gives 0 in this stub, whereas Unity reports the first submesh's index within
        /// a combined mesh when the renderer is statically batched.
        /// </summary>
        public int subMeshStartIndex => 0;
        public float scaleInLightmap { get; set; } = 1f;

        protected override Bounds GetLocalBounds()
        {
            var f = GetComponent<MeshFilter>();
            return f != null && f.sharedMesh != null ? f.sharedMesh.bounds : default;
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        private Dictionary<int, float> m_BlendWeights = new Dictionary<int, float>();
        private Bounds? m_LocalBounds;

        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public SkinQuality quality { get; set; } = SkinQuality.Auto;
        public bool updateWhenOffscreen { get; set; }
        public bool skinnedMotionVectors { get; set; } = true;
        public bool forceMatrixRecalculationPerRender { get; set; }

        public override Bounds localBounds
        {
            get => m_LocalBounds ?? (sharedMesh != null ? sharedMesh.bounds : default);
            set => m_LocalBounds = value;
        }

        public float GetBlendShapeWeight(int index) => m_BlendWeights.TryGetValue(index, out var w) ? w : 0f;

        public void SetBlendShapeWeight(int index, float value)
        {
            if (sharedMesh != null && (index < 0 || index >= sharedMesh.blendShapeCount))
            {
                Debug.LogError("Array index (" + index + ") is out of bounds (size=" + sharedMesh.blendShapeCount + ")");
                return;
            }
            m_BlendWeights[index] = value;
        }

        public void BakeMesh(Mesh mesh) => BakeMesh(mesh, false);

        /// <summary>
        /// Poses the shared mesh: blend shapes (weights in percent, frames weighted as in Unity),
        /// then linear skinning by bones and bind poses, expressed in this renderer's local space.
        /// </summary>
        public void BakeMesh(Mesh mesh, bool useScale)
        {
            if (mesh == null) throw new ArgumentNullException(nameof(mesh));
            var src = sharedMesh;
            if (src == null) { mesh.Clear(); return; }
            mesh.CopyDataFrom(src);
            mesh.ClearBlendShapes();
            var pos = src.vertices;
            var nrm = src.normals;
            if (nrm.Length != pos.Length) nrm = null;
            foreach (var kv in m_BlendWeights)
                if (kv.Key < src.blendShapeCount && kv.Value != 0f) src.AccumulateBlendShape(kv.Key, kv.Value, pos, nrm);

            var bw = src.boneWeights;
            var bp = src.bindposes;
            var bs = bones;
            if (bw.Length == pos.Length && bs != null && bs.Length > 0 && transform != null)
            {
                var toLocal = RenderMath.LocalToWorld(transform).inverse;
                if (!useScale)
                    toLocal = Matrix4x4.TRS(transform.position, transform.rotation, new Vector3(1f, 1f, 1f)).inverse;
                var skin = new Matrix4x4[bs.Length];
                for (int b = 0; b < bs.Length; b++)
                {
                    var boneM = bs[b] != null ? RenderMath.LocalToWorld(bs[b]) : Matrix4x4.identity;
                    skin[b] = toLocal * boneM * (b < bp.Length ? bp[b] : Matrix4x4.identity);
                }
                for (int i = 0; i < pos.Length; i++)
                {
                    var w = bw[i];
                    Vector3 p = default, n = default;
                    Accumulate(skin, w.boneIndex0, w.weight0, pos[i], nrm, i, ref p, ref n);
                    Accumulate(skin, w.boneIndex1, w.weight1, pos[i], nrm, i, ref p, ref n);
                    Accumulate(skin, w.boneIndex2, w.weight2, pos[i], nrm, i, ref p, ref n);
                    Accumulate(skin, w.boneIndex3, w.weight3, pos[i], nrm, i, ref p, ref n);
                    pos[i] = p;
                    if (nrm != null) nrm[i] = n.normalized;
                }
            }
            mesh.vertices = pos;
            if (nrm != null) mesh.normals = nrm;
            mesh.RecalculateBounds();
        }

        private static void Accumulate(Matrix4x4[] skin, int bone, float weight, Vector3 v, Vector3[] nrm, int i, ref Vector3 p, ref Vector3 n)
        {
            if (weight == 0f || bone < 0 || bone >= skin.Length) return;
            p += skin[bone].MultiplyPoint3x4(v) * weight;
            if (nrm != null) n += skin[bone].MultiplyVector(nrm[i]) * weight;
        }

        protected override Bounds GetLocalBounds() => localBounds;
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] m_Positions = new Vector3[0];

        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = new Color(1f, 1f, 1f, 1f);
        public Color endColor { get; set; } = new Color(1f, 1f, 1f, 1f);
        public int numCornerVertices { get; set; }
        public int numCapVertices { get; set; }
        public LineAlignment alignment { get; set; } = LineAlignment.View;

        public int positionCount
        {
            get => m_Positions.Length;
            set
            {
                var a = new Vector3[Math.Max(0, value)];
                Array.Copy(m_Positions, a, Math.Min(a.Length, m_Positions.Length));
                m_Positions = a;
            }
        }

        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;
        public Vector3 GetPosition(int index) => m_Positions[index];

        /// <summary>Copies up to positionCount entries, as Unity does.</summary>
        public void SetPositions(Vector3[] positions) => Array.Copy(positions, m_Positions, Math.Min(positions.Length, m_Positions.Length));
        public int GetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, m_Positions.Length);
            Array.Copy(m_Positions, positions, n);
            return n;
        }

        protected override Bounds GetLocalBounds()
        {
            if (m_Positions.Length == 0) return default;
            var b = new Bounds(m_Positions[0], new Vector3(0f, 0f, 0f));
            foreach (var p in m_Positions) b.Encapsulate(p);
            return b;
        }
    }

    public class TrailRenderer : Renderer
    {
        /// <summary>
        /// Positions change only through AddPosition and Clear in this stub, so time,
        /// minVertexDistance and emitting have no effect on them, unlike Unity, which records
        /// points as the object moves and drops them after time seconds. No GetLocalBounds override
        /// exists here either, so bounds come from the base default.
        /// </summary>
        private readonly List<Vector3> m_Positions = new List<Vector3>();
        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = new Color(1f, 1f, 1f, 1f);
        public Color endColor { get; set; } = new Color(1f, 1f, 1f, 1f);
        public float minVertexDistance { get; set; } = 0.1f;
        public bool emitting { get; set; } = true;
        public bool autodestruct { get; set; }
        public int positionCount => m_Positions.Count;
        public void Clear() => m_Positions.Clear();
        public void AddPosition(Vector3 position) => m_Positions.Add(position);
        public Vector3 GetPosition(int index) => m_Positions[index];
    }

    public class BillboardRenderer : Renderer
    {
    }

    [Serializable]
    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public float fadeTransitionWidth;
        public Renderer[] renderers;

        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            this.renderers = renderers;
            fadeTransitionWidth = 0f;
        }
    }

    public class LODGroup : Component
    {
        private LOD[] m_LODs = new LOD[0];
        public bool enabled { get; set; } = true;
        public Vector3 localReferencePoint { get; set; }
        public float size { get; set; } = 1f;
        public int lodCount => m_LODs.Length;
        public LODFadeMode fadeMode { get; set; }
        public bool animateCrossFading { get; set; }
        public int forcedLOD { get; private set; } = -1;
        public static float crossFadeAnimationDuration { get; set; } = 0.5f;

        public LOD[] GetLODs() => (LOD[])m_LODs.Clone();
        public void SetLODs(LOD[] lods) => m_LODs = lods == null ? new LOD[0] : (LOD[])lods.Clone();
        public void ForceLOD(int index) => forcedLOD = index;

        /// <summary>Fits size/reference point around all LOD renderers (in local space).</summary>
        public void RecalculateBounds()
        {
            bool any = false;
            Bounds b = default;
            foreach (var lod in m_LODs)
                if (lod.renderers != null)
                    foreach (var r in lod.renderers)
                    {
                        if (r == null) continue;
                        if (!any) { b = r.bounds; any = true; } else b.Encapsulate(r.bounds);
                    }
            if (!any || transform == null) return;
            localReferencePoint = transform.InverseTransformPoint(b.center);
            size = Math.Max(b.size.x, Math.Max(b.size.y, b.size.z));
        }
    }

    public class Light : Behaviour
    {
        private static readonly List<Light> s_All = new List<Light>();

        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public float intensity { get; set; } = 1f;
        public float bounceIntensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public float innerSpotAngle { get; set; } = 21.8f;
        public float colorTemperature { get; set; } = 6570f;
        public bool useColorTemperature { get; set; }
        public LightShadows shadows { get; set; } = LightShadows.None;
        public float shadowStrength { get; set; } = 1f;
        public float shadowBias { get; set; } = 0.05f;
        public float shadowNormalBias { get; set; } = 0.4f;
        public float shadowNearPlane { get; set; } = 0.2f;
        public LightShadowResolution shadowResolution { get; set; } = LightShadowResolution.FromQualitySettings;
        public int cullingMask { get; set; } = -1;
        public int renderingLayerMask { get; set; } = 1;
        public LightRenderMode renderMode { get; set; } = LightRenderMode.Auto;
        public LightmapBakeType lightmapBakeType { get; set; } = LightmapBakeType.Realtime;
        public Texture cookie { get; set; }
        public float cookieSize { get; set; } = 10f;
        public Vector2 areaSize { get; set; } = new Vector2(1f, 1f);

        public Light() { lock (s_All) s_All.Add(this); }

        /// <summary>Enabled, active lights of a type whose culling mask includes the layer.</summary>
        public static Light[] GetLights(LightType type, int layer)
        {
            var r = new List<Light>();
            lock (s_All)
            {
                s_All.RemoveAll(l => l == null);
                foreach (var l in s_All)
                    if (l.type == type && l.enabled && l.gameObject != null && l.gameObject.activeInHierarchy && (l.cullingMask & (1 << layer)) != 0) r.Add(l);
            }
            return r.ToArray();
        }
    }

    public class ReflectionProbe : Behaviour
    {
        private int m_RenderId;
        public ReflectionProbeMode mode { get; set; } = ReflectionProbeMode.Baked;
        public ReflectionProbeRefreshMode refreshMode { get; set; } = ReflectionProbeRefreshMode.OnAwake;
        public ReflectionProbeTimeSlicingMode timeSlicingMode { get; set; } = ReflectionProbeTimeSlicingMode.AllFacesAtOnce;
        public Vector3 size { get; set; } = new Vector3(10f, 10f, 10f);
        public Vector3 center { get; set; }
        public float intensity { get; set; } = 1f;
        public int importance { get; set; } = 1;
        public int resolution { get; set; } = 128;
        public bool boxProjection { get; set; }
        public float blendDistance { get; set; } = 1f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float shadowDistance { get; set; } = 100f;
        public int cullingMask { get; set; } = -1;
        public bool hdr { get; set; } = true;
        public Color backgroundColor { get; set; }
        public Texture customBakedTexture { get; set; }
        public Texture bakedTexture { get; set; }
        public RenderTexture realtimeTexture { get; set; }
        public Texture texture => mode == ReflectionProbeMode.Realtime ? realtimeTexture : (customBakedTexture ?? bakedTexture);
        public Bounds bounds => new Bounds((transform != null ? transform.position : default) + center, size);

        /// <summary>Returns a render id; rendering finishes immediately.</summary>
        public int RenderProbe() => ++m_RenderId;
        public int RenderProbe(RenderTexture targetTexture) { realtimeTexture = targetTexture; return ++m_RenderId; }
        public bool IsFinishedRendering(int renderId) => true;
        /// <summary>
        /// The body is empty in this stub, unlike Unity, where Reset returns the probe's parameters
        /// to their defaults.
        /// </summary>
        public void Reset() { }
    }

    public sealed class OcclusionPortal : Component
    {
        public bool open { get; set; } = true;
    }

    public static class StaticBatchingUtility
    {
        /// <summary>Marks the renderers under the root as statically batched (no mesh merging).</summary>
        public static void Combine(GameObject staticBatchRoot)
        {
            if (staticBatchRoot == null) return;
            foreach (var r in staticBatchRoot.GetComponentsInChildren<MeshRenderer>()) r.isPartOfStaticBatch = true;
        }

        /// <summary>
        /// staticBatchRoot is ignored in this stub, and renderers are only flagged as batched,
        /// unlike Unity, which merges their meshes into combined static-batch meshes under that
        /// root.
        /// </summary>
        public static void Combine(GameObject[] gos, GameObject staticBatchRoot)
        {
            foreach (var go in gos) if (go != null) foreach (var r in go.GetComponentsInChildren<MeshRenderer>()) r.isPartOfStaticBatch = true;
        }
    }
}
