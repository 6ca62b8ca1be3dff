// Stand-in for Unity's Camera: registry (main/allCameras), settings, and real projection math from the transform and Screen size.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2, DeferredShading = 3 }
    public enum CameraType { Game = 1, SceneView = 2, Preview = 4, VR = 8, Reflection = 16 }
    public enum TransparencySortMode { Default, Perspective, Orthographic, CustomAxis }
    [Flags] public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }

    public class Camera : Behaviour
    {
        public enum MonoOrStereoscopicEye { Left, Right, Mono }
        public enum GateFitMode { Vertical = 1, Horizontal = 2, Fill = 3, Overscan = 4, None = 0 }
        public delegate void CameraCallback(Camera cam);

        private static readonly List<Camera> s_Cameras = new List<Camera>();
        public static CameraCallback onPreCull;
        public static CameraCallback onPreRender;
        public static CameraCallback onPostRender;

        private float? m_Aspect;
        private Matrix4x4? m_Projection;
        private Matrix4x4? m_WorldToCamera;
        private float[] m_LayerCullDistances = new float[32];

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public int cullingMask { get; set; } = -1;
        public int eventMask { get; set; } = -1;
        public float depth { get; set; }
        public RenderTexture targetTexture { get; set; }
        public int targetDisplay { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public bool useOcclusionCulling { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public bool allowHDR { get; set; } = true;
        public bool allowDynamicResolution { get; set; }
        public bool layerCullSpherical { get; set; }
        public DepthTextureMode depthTextureMode { get; set; }
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        public CameraType cameraType { get; set; } = CameraType.Game;
        public TransparencySortMode transparencySortMode { get; set; }
        public OpaqueSortMode opaqueSortMode { get; set; }
        public bool usePhysicalProperties { get; set; }
        public float focalLength { get; set; } = 50f;
        public Vector2 sensorSize { get; set; } = new Vector2(36f, 24f);
        public Vector2 lensShift { get; set; }
        public GateFitMode gateFit { get; set; } = GateFitMode.Horizontal;
        public bool forceIntoRenderTexture { get; set; }
        /// <summary>
        /// Always zero in this stub, while Unity reports the camera's world-space speed from its
        /// movement between frames.
        /// </summary>
        public Vector3 velocity => new Vector3(0f, 0f, 0f);
        public ulong overrideSceneCullingMask { get; set; }

        public Camera() { lock (s_Cameras) s_Cameras.Add(this); }

        private bool IsActiveCamera => this != null && enabled && gameObject != null && gameObject.activeInHierarchy;

        private static List<Camera> Live()
        {
            lock (s_Cameras)
            {
                s_Cameras.RemoveAll(c => c == null);
                return new List<Camera>(s_Cameras);
            }
        }

        /// <summary>First enabled, active camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (var c in Live())
                    if (c.IsActiveCamera && c.gameObject.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        /// <summary>The camera rendering right now; no rendering happens here, so always null.</summary>
        public static Camera current => null;

        public static Camera[] allCameras
        {
            get
            {
                var r = Live().FindAll(c => c.IsActiveCamera);
                r.Sort((a, b) => a.depth.CompareTo(b.depth));
                return r.ToArray();
            }
        }

        public static int allCamerasCount => allCameras.Length;

        public static int GetAllCameras(Camera[] cameras)
        {
            var all = allCameras;
            int n = Math.Min(all.Length, cameras.Length);
            Array.Copy(all, cameras, n);
            return n;
        }

        public float[] layerCullDistances
        {
            get => (float[])m_LayerCullDistances.Clone();
            set
            {
                if (value == null || value.Length != 32) throw new ArgumentException("Array needs to contain exactly 32 floats for layerCullDistances.");
                m_LayerCullDistances = (float[])value.Clone();
            }
        }

        // ---- viewport size ----

        public int pixelWidth => Math.Max(1, (int)Math.Round(TargetWidth * Clamp01(rect.width)));
        public int pixelHeight => Math.Max(1, (int)Math.Round(TargetHeight * Clamp01(rect.height)));
        /// <summary>
        /// Both scaled sizes equal the plain pixel sizes in this stub, which ignores the dynamic
        /// resolution scaling that Unity applies to scaledPixelWidth and scaledPixelHeight.
        /// </summary>
        public int scaledPixelWidth => pixelWidth;
        public int scaledPixelHeight => pixelHeight;
        private int TargetWidth => targetTexture != null ? targetTexture.width : Screen.width;
        private int TargetHeight => targetTexture != null ? targetTexture.height : Screen.height;
        private static float Clamp01(float v) => v < 0f ? 0f : v > 1f ? 1f : v;

        public Rect pixelRect
        {
            get => new Rect(rect.x * TargetWidth, rect.y * TargetHeight, pixelWidth, pixelHeight);
            set => rect = new Rect(value.x / TargetWidth, value.y / TargetHeight, value.width / TargetWidth, value.height / TargetHeight);
        }

        public float aspect
        {
            get => m_Aspect ?? (float)pixelWidth / pixelHeight;
            set => m_Aspect = value;
        }

        public void ResetAspect() => m_Aspect = null;

        // ---- matrices ----

        private Vector3 Pos => transform != null ? transform.position : default;
        private Quaternion Rot => transform != null ? transform.rotation : Quaternion.identity;

        public Matrix4x4 projectionMatrix
        {
            get => m_Projection ?? (orthographic
                ? Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane)
                : Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane));
            set => m_Projection = value;
        }

        public Matrix4x4 nonJitteredProjectionMatrix { get => projectionMatrix; set => projectionMatrix = value; }
        public void ResetProjectionMatrix() => m_Projection = null;

        /// <summary>World to view space (OpenGL convention: the camera looks down -Z).</summary>
        public Matrix4x4 worldToCameraMatrix
        {
            get => m_WorldToCamera ?? Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(Pos, Rot, new Vector3(1f, 1f, 1f)).inverse;
            set => m_WorldToCamera = value;
        }

        public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;
        public void ResetWorldToCameraMatrix() => m_WorldToCamera = null;
        /// <summary>
        /// This gives the current frame's view-projection, whereas Unity returns the matrix the
        /// camera used in the previous frame.
        /// </summary>
        public Matrix4x4 previousViewProjectionMatrix => projectionMatrix * worldToCameraMatrix;

        // ---- projection math (camera space: +Z forward, as the transform sees it) ----

        private float TanHalfFov => (float)Math.Tan(fieldOfView * 0.5 * Math.PI / 180.0);

        /// <summary>Viewport coordinates (0..1) with z = distance along the view direction.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(Rot) * (position - Pos);
            float nx, ny;
            if (orthographic)
            {
                nx = local.x / (orthographicSize * aspect);
                ny = local.y / orthographicSize;
            }
            else
            {
                float t = TanHalfFov;
                nx = local.x / (local.z * t * aspect);
                ny = local.y / (local.z * t);
            }
            return new Vector3((nx + 1f) * 0.5f, (ny + 1f) * 0.5f, local.z);
        }

        /// <summary>
        /// This and the other eye overloads ignore the eye argument and map every eye as the mono
        /// camera. Unity uses that eye's own view and projection on a stereo camera.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 position, MonoOrStereoscopicEye eye) => WorldToViewportPoint(position);

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float nx = position.x * 2f - 1f, ny = position.y * 2f - 1f, z = position.z;
            Vector3 local;
            if (orthographic) local = new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, z);
            else
            {
                float t = TanHalfFov;
                local = new Vector3(nx * z * t * aspect, ny * z * t, z);
            }
            return Pos + Rot * local;
        }

        public Vector3 ViewportToWorldPoint(Vector3 position, MonoOrStereoscopicEye eye) => ViewportToWorldPoint(position);

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            var pr = pixelRect;
            return new Vector3(pr.x + position.x * pr.width, pr.y + position.y * pr.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            var pr = pixelRect;
            return new Vector3((position.x - pr.x) / pr.width, (position.y - pr.y) / pr.height, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
        public Vector3 WorldToScreenPoint(Vector3 position, MonoOrStereoscopicEye eye) => WorldToScreenPoint(position);
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));
        public Vector3 ScreenToWorldPoint(Vector3 position, MonoOrStereoscopicEye eye) => ScreenToWorldPoint(position);

        /// <summary>Ray from the near plane through the viewport point.</summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            var origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            var dir = orthographic ? Rot * new Vector3(0f, 0f, 1f) : (origin - Pos).normalized;
            return new Ray(origin, dir);
        }

        public Ray ViewportPointToRay(Vector3 position, MonoOrStereoscopicEye eye) => ViewportPointToRay(position);
        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));
        public Ray ScreenPointToRay(Vector3 position, MonoOrStereoscopicEye eye) => ScreenPointToRay(position);

        /// <summary>Corners (camera space) of the frustum slice at z, in the order bottom-left, top-left, top-right, bottom-right.</summary>
        public void CalculateFrustumCorners(Rect viewport, float z, MonoOrStereoscopicEye eye, Vector3[] outCorners)
        {
            if (outCorners == null || outCorners.Length < 4) throw new ArgumentException("outCorners minimum size is 4");
            float hx, hy;
            if (orthographic) { hy = orthographicSize; hx = hy * aspect; }
            else { hy = z * TanHalfFov; hx = hy * aspect; }
            float x0 = -hx + viewport.x * 2f * hx, x1 = -hx + (viewport.x + viewport.width) * 2f * hx;
            float y0 = -hy + viewport.y * 2f * hy, y1 = -hy + (viewport.y + viewport.height) * 2f * hy;
            outCorners[0] = new Vector3(x0, y0, z); outCorners[1] = new Vector3(x0, y1, z);
            outCorners[2] = new Vector3(x1, y1, z); outCorners[3] = new Vector3(x1, y0, z);
        }

        /// <summary>True when a world-space sphere intersects this camera's view frustum.</summary>
        internal bool SphereInFrustum(Vector3 center, float radius)
        {
            var p = Quaternion.Inverse(Rot) * (center - Pos);
            if (p.z + radius < nearClipPlane || p.z - radius > farClipPlane) return false;
            if (orthographic)
                return Math.Abs(p.x) - radius <= orthographicSize * aspect && Math.Abs(p.y) - radius <= orthographicSize;
            double v = Math.Atan(TanHalfFov), h = Math.Atan(TanHalfFov * aspect);
            // Signed distance of the point to each side plane (positive = outside).
            double dx = Math.Abs(p.x) * Math.Cos(h) - p.z * Math.Sin(h);
            double dy = Math.Abs(p.y) * Math.Cos(v) - p.z * Math.Sin(v);
            return dx <= radius && dy <= radius;
        }

        // ---- rendering (nothing is drawn) ----

        public void Render()
        {
            // Runs only the three static callbacks, in cull, pre-render, post-render order.
            // Unity's Render also culls and draws into the camera's target.
            onPreCull?.Invoke(this);
            onPreRender?.Invoke(this);
            onPostRender?.Invoke(this);
        }

        /// <summary>
        /// This stub drops the shader and tag, and SetReplacementShader below stores nothing, so no
        /// replacement ever applies. Unity renders with the replacement shader in both cases.
        /// </summary>
        public void RenderWithShader(Shader shader, string replacementTag) => Render();
        public void SetReplacementShader(Shader shader, string replacementTag) { }
        public void ResetReplacementShader() { }
        /// <summary>
        /// Renders nothing and always returns true. Unity renders the faces selected by faceMask
        /// and returns false when it cannot.
        /// </summary>
        public bool RenderToCubemap(RenderTexture cubemap, int faceMask = 63) => true;
        /// <summary>
        /// Copies only the settings listed here plus the transform's position and rotation. Unity's
        /// CopyFrom copies all camera settings and also the other camera's layer.
        /// </summary>
        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView; nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane;
            orthographic = other.orthographic; orthographicSize = other.orthographicSize; cullingMask = other.cullingMask;
            depth = other.depth; clearFlags = other.clearFlags; backgroundColor = other.backgroundColor; rect = other.rect;
            targetTexture = other.targetTexture; m_Aspect = other.m_Aspect;
            if (transform != null && other.transform != null) { transform.position = other.transform.position; transform.rotation = other.transform.rotation; }
        }
        /// <summary>
        /// The three command buffer methods do nothing in this stub, so buffers are never stored or
        /// run. Unity keeps them and executes them at the given camera event.
        /// </summary>
        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer) { }
        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer) { }
        public void RemoveAllCommandBuffers() { }
    }

}
