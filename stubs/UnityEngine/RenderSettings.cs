// Stand-in for Unity's global render state: RenderSettings, QualitySettings, Graphics, CullingGroup.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Global render and quality settings here are plain static properties that start at fixed
    /// defaults and affect nothing else. Each CullingGroup adds itself to a shared list when
    /// constructed and removes itself on Dispose.
    /// </summary>
    public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }
    public enum ShadowQuality { Disable, HardOnly, All }
    public enum ShadowResolution { Low, Medium, High, VeryHigh }
    public enum ShadowProjection { CloseFit, StableFit }
    public enum AnisotropicFiltering { Disable, Enable, ForceEnable }
    public enum ColorSpace { Uninitialized = -1, Gamma = 0, Linear = 1 }
    public enum ShadowmaskMode { Shadowmask, DistanceShadowmask }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogDensity { get; set; } = 0.01f;
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static float fogStartDistance { get; set; } = 0f;
        public static float fogEndDistance { get; set; } = 300f;
        public static AmbientMode ambientMode { get; set; } = AmbientMode.Skybox;
        public static Color ambientSkyColor { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
        public static Color ambientEquatorColor { get; set; } = new Color(0.114f, 0.125f, 0.133f, 1f);
        public static Color ambientGroundColor { get; set; } = new Color(0.047f, 0.043f, 0.035f, 1f);
        public static Color ambientLight { get => ambientSkyColor; set => ambientSkyColor = value; }
        public static float ambientIntensity { get; set; } = 1f;
        public static Material skybox { get; set; }
        public static Light sun { get; set; }
        public static float reflectionIntensity { get; set; } = 1f;
        public static int reflectionBounces { get; set; } = 1;
        public static DefaultReflectionMode defaultReflectionMode { get; set; } = DefaultReflectionMode.Skybox;
        public static int defaultReflectionResolution { get; set; } = 128;
        public static Texture customReflection { get; set; }
        public static Color subtractiveShadowColor { get; set; } = new Color(0.42f, 0.478f, 0.627f, 1f);
        public static float haloStrength { get; set; } = 0.5f;
        public static float flareStrength { get; set; } = 1f;
        public static float flareFadeSpeed { get; set; } = 3f;
    }

    public static class QualitySettings
    {
        private static int s_Level = 5;
        /// <summary>
        /// There are six fixed level names here, whereas Unity takes the list from the project's
        /// quality settings.
        /// </summary>
        public static string[] names { get; set; } = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static event Action<int, int> activeQualityLevelChanged;

        public static int GetQualityLevel() => s_Level;
        public static void SetQualityLevel(int index) => SetQualityLevel(index, true);

        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            if (index < 0 || index >= names.Length) return;
            int old = s_Level;
            s_Level = index;
            if (old != index) activeQualityLevelChanged?.Invoke(old, index);
        }

        public static void IncreaseLevel(bool applyExpensiveChanges = false) => SetQualityLevel(Math.Min(names.Length - 1, s_Level + 1), applyExpensiveChanges);
        public static void DecreaseLevel(bool applyExpensiveChanges = false) => SetQualityLevel(Math.Max(0, s_Level - 1), applyExpensiveChanges);
        /// <summary>
        /// The index is ignored and the single renderPipeline value is returned, whereas Unity
        /// returns the asset assigned to that quality level.
        /// </summary>
        public static RenderPipelineAsset GetRenderPipelineAssetAt(int index) => renderPipeline;

        public static RenderPipelineAsset renderPipeline { get; set; }
        public static float shadowDistance { get; set; } = 150f;
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.High;
        public static ShadowProjection shadowProjection { get; set; } = ShadowProjection.StableFit;
        public static int shadowCascades { get; set; } = 4;
        public static float shadowNearPlaneOffset { get; set; } = 3f;
        public static ShadowmaskMode shadowmaskMode { get; set; } = ShadowmaskMode.DistanceShadowmask;
        public static float lodBias { get; set; } = 2f;
        public static int maximumLODLevel { get; set; }
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
        public static int pixelLightCount { get; set; } = 4;
        public static int masterTextureLimit { get; set; }
        public static int globalTextureMipmapLimit { get => masterTextureLimit; set => masterTextureLimit = value; }
        public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
        public static bool softParticles { get; set; } = true;
        public static bool softVegetation { get; set; } = true;
        public static bool realtimeReflectionProbes { get; set; } = true;
        public static bool billboardsFaceCameraPosition { get; set; } = true;
        public static bool streamingMipmapsActive { get; set; }
        public static float streamingMipmapsMemoryBudget { get; set; } = 512f;
        public static SkinWeights skinWeights { get; set; } = SkinWeights.FourBones;
        public static int maxQueuedFrames { get; set; } = 2;
        public static int asyncUploadTimeSlice { get; set; } = 2;
        public static int asyncUploadBufferSize { get; set; } = 16;
        public static int particleRaycastBudget { get; set; } = 4096;
        public static float resolutionScalingFixedDPIFactor { get; set; } = 1f;
        /// <summary>
        /// Both color-space properties are fixed at Linear here, whereas Unity reports the color
        /// space configured for the project.
        /// </summary>
        public static ColorSpace activeColorSpace => ColorSpace.Linear;
        public static ColorSpace desiredColorSpace => ColorSpace.Linear;
    }

    /// <summary>Nothing is drawn; texture copies move the stored pixels.</summary>
    public static class Graphics
    {
        public static RenderTexture activeColorBuffer => RenderTexture.active;

        private static void CopyPixels(Texture src, Texture dst)
        {
            if (src == null || dst == null || dst.width <= 0 || dst.height <= 0) return;
            var s = src.Pixels; var d = dst.Pixels;
            if (src.width <= 0 || src.height <= 0) return;
            for (int y = 0; y < dst.height; y++)
                for (int x = 0; x < dst.width; x++)
                    d[y * dst.width + x] = s[(y * src.height / dst.height) * src.width + x * src.width / dst.width];
        }

        public static void Blit(Texture source, RenderTexture dest) => CopyPixels(source, dest ?? RenderTexture.active);
        /// <summary>
        /// Material and pass arguments are ignored in every Blit overload, so no shader runs,
        /// whereas Unity renders the source through the material instead of copying raw pixels.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat) => CopyPixels(source, dest ?? RenderTexture.active);
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) => CopyPixels(source, dest ?? RenderTexture.active);
        public static void Blit(Texture source, Material mat) => CopyPixels(source, RenderTexture.active);
        public static void Blit(Texture source, Material mat, int pass) => CopyPixels(source, RenderTexture.active);
        /// <summary>
        /// Scale and offset are ignored here, whereas Unity applies them to the source coordinates.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset) => CopyPixels(source, dest ?? RenderTexture.active);
        public static void CopyTexture(Texture src, Texture dst) => CopyPixels(src, dst);
        /// <summary>
        /// Element and mip indices are ignored and the whole texture is resampled by nearest pixel,
        /// whereas Unity copies only the given slice and mip.
        /// </summary>
        public static void CopyTexture(Texture src, int srcElement, int srcMip, Texture dst, int dstElement, int dstMip) => CopyPixels(src, dst);
        public static bool ConvertTexture(Texture src, Texture dst) { CopyPixels(src, dst); return true; }
        public static void SetRenderTarget(RenderTexture rt) => RenderTexture.active = rt;
        /// <summary>
        /// The body is empty here, so the buffer's commands never run, unlike Unity, which executes
        /// them immediately.
        /// </summary>
        public static void ExecuteCommandBuffer(CommandBuffer buffer) { }

        /// <summary>
        /// Every DrawMesh, DrawMeshNow, DrawMeshInstanced and DrawTexture overload has an empty
        /// body, so nothing is queued or drawn, whereas Unity renders the mesh or texture.
        /// </summary>
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer) { }
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer, Camera camera, int submeshIndex = 0, MaterialPropertyBlock properties = null, ShadowCastingMode castShadows = ShadowCastingMode.On, bool receiveShadows = true) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex = 0, MaterialPropertyBlock properties = null, ShadowCastingMode castShadows = ShadowCastingMode.On, bool receiveShadows = true, Transform probeAnchor = null, bool useLightProbes = true) { }
        public static void DrawMeshNow(Mesh mesh, Vector3 position, Quaternion rotation) { }
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices) { }
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count, MaterialPropertyBlock properties = null, ShadowCastingMode castShadows = ShadowCastingMode.On, bool receiveShadows = true, int layer = 0, Camera camera = null, LightProbeUsage lightProbeUsage = LightProbeUsage.BlendProbes) { }
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, List<Matrix4x4> matrices, MaterialPropertyBlock properties = null, ShadowCastingMode castShadows = ShadowCastingMode.On, bool receiveShadows = true, int layer = 0, Camera camera = null, LightProbeUsage lightProbeUsage = LightProbeUsage.BlendProbes) { }
        public static void DrawTexture(Rect screenRect, Texture texture) { }
        public static void DrawTexture(Rect screenRect, Texture texture, Material mat) { }
    }

    public struct BoundingSphere
    {
        public Vector3 position;
        public float radius;
        public BoundingSphere(Vector3 pos, float rad) { position = pos; radius = rad; }
        public BoundingSphere(Vector4 packedSphere) { position = new Vector3(packedSphere.x, packedSphere.y, packedSphere.z); radius = packedSphere.w; }
    }

    public struct CullingGroupEvent
    {
        private int m_Index;
        private bool m_IsVisible, m_WasVisible;
        private int m_Distance, m_PrevDistance;

        internal CullingGroupEvent(int index, bool isVisible, bool wasVisible, int distance, int prevDistance)
        {
            m_Index = index; m_IsVisible = isVisible; m_WasVisible = wasVisible; m_Distance = distance; m_PrevDistance = prevDistance;
        }

        public int index => m_Index;
        public bool isVisible => m_IsVisible;
        public bool wasVisible => m_WasVisible;
        public bool hasBecomeVisible => m_IsVisible && !m_WasVisible;
        public bool hasBecomeInvisible => !m_IsVisible && m_WasVisible;
        public int currentDistance => m_Distance;
        public int previousDistance => m_PrevDistance;
    }

    /// <summary>
    /// Visibility (against targetCamera's frustum; everything is visible with no camera) and
    /// distance bands (from the reference point to each sphere's surface) are computed on query.
    /// UpdateAll, run once a frame by the player loop, raises onStateChanged for spheres that changed.
    /// </summary>
    public class CullingGroup : IDisposable
    {
        public delegate void StateChanged(CullingGroupEvent sphere);

        private static readonly List<CullingGroup> s_Groups = new List<CullingGroup>();

        private BoundingSphere[] m_Spheres = new BoundingSphere[0];
        private int m_Count;
        private float[] m_Distances = new float[0];
        private Vector3 m_RefPoint;
        private Transform m_RefTransform;
        private bool[] m_LastVisible = new bool[0];
        private int[] m_LastDistance = new int[0];
        private bool m_Disposed;

        public StateChanged onStateChanged;
        public bool enabled { get; set; } = true;
        public Camera targetCamera { get; set; }

        public CullingGroup() { lock (s_Groups) s_Groups.Add(this); }

        public void Dispose()
        {
            m_Disposed = true;
            onStateChanged = null;
            lock (s_Groups) s_Groups.Remove(this);
        }

        public void SetBoundingSpheres(BoundingSphere[] array)
        {
            m_Spheres = array ?? new BoundingSphere[0];
            m_Count = m_Spheres.Length;
            m_LastVisible = new bool[m_Spheres.Length];
            m_LastDistance = new int[m_Spheres.Length];
            for (int i = 0; i < m_Count; i++) { m_LastVisible[i] = ComputeVisible(i); m_LastDistance[i] = ComputeDistance(i); }
        }

        public void SetBoundingSphereCount(int count)
        {
            if (count < 0 || count > m_Spheres.Length) throw new ArgumentOutOfRangeException(nameof(count));
            m_Count = count;
        }

        public void EraseSwapBack(int index)
        {
            m_Spheres[index] = m_Spheres[m_Count - 1];
            m_Count--;
        }

        public void SetBoundingDistances(float[] distances) => m_Distances = distances == null ? new float[0] : (float[])distances.Clone();
        public void SetDistanceReferencePoint(Vector3 point) { m_RefPoint = point; m_RefTransform = null; }
        public void SetDistanceReferencePoint(Transform transform) => m_RefTransform = transform;

        private Vector3 RefPoint => m_RefTransform != null ? m_RefTransform.position : m_RefPoint;

        private bool ComputeVisible(int i)
        {
            var cam = targetCamera;
            if (cam == null) return true;
            var s = m_Spheres[i];
            return cam.SphereInFrustum(s.position, s.radius);
        }

        private int ComputeDistance(int i)
        {
            if (m_Distances.Length == 0) return 0;
            var s = m_Spheres[i];
            float d = (s.position - RefPoint).magnitude - s.radius;
            for (int b = 0; b < m_Distances.Length; b++) if (d < m_Distances[b]) return b;
            return m_Distances.Length;
        }

        private void CheckIndex(int index)
        {
            if (index < 0 || index >= m_Count) throw new ArgumentOutOfRangeException(nameof(index), "Index out of bounds.");
        }

        public bool IsVisible(int index) { CheckIndex(index); return ComputeVisible(index); }
        public int GetDistance(int index) { CheckIndex(index); return ComputeDistance(index); }

        public int QueryIndices(bool visible, int[] result, int firstIndex) => Query(i => ComputeVisible(i) == visible, result, firstIndex);
        public int QueryIndices(int distanceIndex, int[] result, int firstIndex) => Query(i => ComputeDistance(i) == distanceIndex, result, firstIndex);
        public int QueryIndices(bool visible, int distanceIndex, int[] result, int firstIndex) => Query(i => ComputeVisible(i) == visible && ComputeDistance(i) == distanceIndex, result, firstIndex);

        private int Query(Func<int, bool> match, int[] result, int firstIndex)
        {
            int n = 0;
            for (int i = firstIndex; i < m_Count && n < result.Length; i++) if (match(i)) result[n++] = i;
            return n;
        }

        internal void Update()
        {
            if (m_Disposed || !enabled) return;
            for (int i = 0; i < m_Count && i < m_LastVisible.Length; i++)
            {
                bool vis = ComputeVisible(i);
                int dist = ComputeDistance(i);
                if (vis == m_LastVisible[i] && dist == m_LastDistance[i]) continue;
                var evt = new CullingGroupEvent(i, vis, m_LastVisible[i], dist, m_LastDistance[i]);
                m_LastVisible[i] = vis; m_LastDistance[i] = dist;
                onStateChanged?.Invoke(evt);
            }
        }

        /// <summary>Hook for the player loop (once a frame).</summary>
        internal static void UpdateAll()
        {
            CullingGroup[] groups;
            lock (s_Groups) groups = s_Groups.ToArray();
            foreach (var g in groups) g.Update();
        }
    }
}
