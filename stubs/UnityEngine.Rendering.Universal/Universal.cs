// Stand-in for the Universal Render Pipeline: pipeline asset, camera data, post-process effects, renderer features.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.Universal
{
    public enum AntialiasingMode { None, FastApproximateAntialiasing, SubpixelMorphologicalAntiAliasing, TemporalAntiAliasing }
    public enum AntialiasingQuality { Low, Medium, High }
    public enum CameraRenderType { Base, Overlay }
    public enum ShadowCascadesOption { NoCascades, TwoCascades, FourCascades }
    public enum ShadowResolution { _256 = 256, _512 = 512, _1024 = 1024, _2048 = 2048, _4096 = 4096 }
    public enum MsaaQuality { Disabled = 1, _2x = 2, _4x = 4, _8x = 8 }
    public enum ColorGradingMode { LowDynamicRange, HighDynamicRange }
    public enum LightRenderingMode { Disabled = 0, PerVertex = 2, PerPixel = 1 }

    /// <summary>URP settings. The private m_ fields carry the names URP uses (the game writes some by reflection).</summary>
    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        [SerializeField] float m_RenderScale = 1f;
        [SerializeField] float m_ShadowDistance = 50f;
        [SerializeField] int m_MSAA = 1;
        [SerializeField] bool m_SupportsHDR = true;
        [SerializeField] bool m_UseSRPBatcher = true;
        [SerializeField] bool m_SupportsDynamicBatching;
        [SerializeField] bool m_RequireDepthTexture;
        [SerializeField] bool m_RequireOpaqueTexture;
        [SerializeField] ShadowCascadesOption m_ShadowCascades = ShadowCascadesOption.NoCascades;
        [SerializeField] float m_Cascade2Split = 0.25f;
        [SerializeField] Vector3 m_Cascade4Split = new Vector3(0.067f, 0.2f, 0.467f);
        [SerializeField] bool m_MainLightShadowsSupported = true;
        [SerializeField] int m_MainLightShadowmapResolution = 2048;
        [SerializeField] bool m_AdditionalLightShadowsSupported;
        [SerializeField] int m_AdditionalLightsShadowmapResolution = 512;
        [SerializeField] int m_AdditionalLightsPerObjectLimit = 4;
        [SerializeField] float m_ShadowDepthBias = 1f;
        [SerializeField] float m_ShadowNormalBias = 1f;
        [SerializeField] bool m_SoftShadowsSupported;
        [SerializeField] ColorGradingMode m_ColorGradingMode = ColorGradingMode.LowDynamicRange;
        [SerializeField] int m_ColorGradingLutSize = 32;
        [SerializeField] LightRenderingMode m_MainLightRenderingMode = LightRenderingMode.PerPixel;
        [SerializeField] LightRenderingMode m_AdditionalLightsRenderingMode = LightRenderingMode.PerPixel;

        public float renderScale { get { return m_RenderScale; } set { m_RenderScale = Mathf.Clamp(value, 0.1f, 2f); } }
        public float shadowDistance { get { return m_ShadowDistance; } set { m_ShadowDistance = Mathf.Max(0f, value); } }
        public int msaaSampleCount { get { return m_MSAA; } set { m_MSAA = value; } }
        public bool supportsHDR { get { return m_SupportsHDR; } set { m_SupportsHDR = value; } }
        public bool useSRPBatcher { get { return m_UseSRPBatcher; } set { m_UseSRPBatcher = value; } }
        public bool supportsDynamicBatching { get { return m_SupportsDynamicBatching; } set { m_SupportsDynamicBatching = value; } }
        public bool supportsCameraDepthTexture { get { return m_RequireDepthTexture; } set { m_RequireDepthTexture = value; } }
        public bool supportsCameraOpaqueTexture { get { return m_RequireOpaqueTexture; } set { m_RequireOpaqueTexture = value; } }
        public int shadowCascadeCount
        {
            get { return m_ShadowCascades == ShadowCascadesOption.FourCascades ? 4 : m_ShadowCascades == ShadowCascadesOption.TwoCascades ? 2 : 1; }
            set { m_ShadowCascades = value >= 4 ? ShadowCascadesOption.FourCascades : value >= 2 ? ShadowCascadesOption.TwoCascades : ShadowCascadesOption.NoCascades; }
        }
        public ShadowCascadesOption shadowCascadeOption { get { return m_ShadowCascades; } set { m_ShadowCascades = value; } }
        public float cascade2Split { get { return m_Cascade2Split; } set { m_Cascade2Split = value; } }
        public Vector3 cascade4Split { get { return m_Cascade4Split; } set { m_Cascade4Split = value; } }
        public bool supportsMainLightShadows { get { return m_MainLightShadowsSupported; } set { m_MainLightShadowsSupported = value; } }
        public int mainLightShadowmapResolution { get { return m_MainLightShadowmapResolution; } set { m_MainLightShadowmapResolution = value; } }
        public bool supportsAdditionalLightShadows { get { return m_AdditionalLightShadowsSupported; } set { m_AdditionalLightShadowsSupported = value; } }
        public int additionalLightsShadowmapResolution { get { return m_AdditionalLightsShadowmapResolution; } set { m_AdditionalLightsShadowmapResolution = value; } }
        public int maxAdditionalLightsCount { get { return m_AdditionalLightsPerObjectLimit; } set { m_AdditionalLightsPerObjectLimit = Mathf.Clamp(value, 0, 8); } }
        public float shadowDepthBias { get { return m_ShadowDepthBias; } set { m_ShadowDepthBias = value; } }
        public float shadowNormalBias { get { return m_ShadowNormalBias; } set { m_ShadowNormalBias = value; } }
        public bool supportsSoftShadows { get { return m_SoftShadowsSupported; } set { m_SoftShadowsSupported = value; } }
        public ColorGradingMode colorGradingMode { get { return m_ColorGradingMode; } set { m_ColorGradingMode = value; } }
        public int colorGradingLutSize { get { return m_ColorGradingLutSize; } set { m_ColorGradingLutSize = Mathf.Clamp(value, 16, 65); } }
        public LightRenderingMode mainLightRenderingMode { get { return m_MainLightRenderingMode; } }
        public LightRenderingMode additionalLightsRenderingMode { get { return m_AdditionalLightsRenderingMode; } }
    }

    /// <summary>URP's per-camera settings.</summary>
    [DisallowMultipleComponent]
    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public bool renderPostProcessing { get; set; }
        public AntialiasingMode antialiasing { get; set; } = AntialiasingMode.None;
        public AntialiasingQuality antialiasingQuality { get; set; } = AntialiasingQuality.High;
        public bool stopNaN { get; set; }
        public bool dithering { get; set; }
        public bool renderShadows { get; set; } = true;
        public bool requiresDepthTexture { get; set; }
        public bool requiresColorTexture { get; set; }
        public CameraRenderType renderType { get; set; } = CameraRenderType.Base;
        /// <summary>
        /// In URP the getter returns null for a camera whose renderType is Overlay. This stub
        /// returns the same list whatever renderType is.
        /// </summary>
        public List<Camera> cameraStack { get; } = new List<Camera>();
        /// <summary>
        /// URP's default volume layer mask is the Default layer (value 1). Here it starts as an
        /// empty mask, so no layer is selected until one is set.
        /// </summary>
        public LayerMask volumeLayerMask { get; set; }
        public Transform volumeTrigger { get; set; }
        public int rendererIndex { get; private set; } = -1;
        public void SetRenderer(int index) { rendererIndex = index; }
    }

    public static class CameraExtensions
    {
        /// <summary>The camera's UniversalAdditionalCameraData, added if missing.</summary>
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera)
        {
            var go = camera.gameObject;
            var data = go.GetComponent<UniversalAdditionalCameraData>();
            if (data == null) data = go.AddComponent<UniversalAdditionalCameraData>();
            return data;
        }
    }

    // ---- Post-process effects (defaults as in URP) ----

    [Serializable, VolumeComponentMenu("Post-processing/Bloom")]
    public sealed class Bloom : VolumeComponent, IPostProcessComponent
    {
        public MinFloatParameter threshold = new MinFloatParameter(0.9f, 0f);
        public MinFloatParameter intensity = new MinFloatParameter(0f, 0f);
        public ClampedFloatParameter scatter = new ClampedFloatParameter(0.7f, 0f, 1f);
        public MinFloatParameter clamp = new MinFloatParameter(65472f, 0f);
        public ColorParameter tint = new ColorParameter(new Color(1f, 1f, 1f, 1f), false, false, true);
        public BoolParameter highQualityFiltering = new BoolParameter(false);
        public ClampedIntParameter skipIterations = new ClampedIntParameter(1, 0, 16);
        public TextureParameter dirtTexture = new TextureParameter(null);
        public MinFloatParameter dirtIntensity = new MinFloatParameter(0f, 0f);
        public bool IsActive() { return intensity.value > 0f; }
        public bool IsTileCompatible() { return false; }
    }

    [Serializable, VolumeComponentMenu("Post-processing/Color Adjustments")]
    public sealed class ColorAdjustments : VolumeComponent, IPostProcessComponent
    {
        public FloatParameter postExposure = new FloatParameter(0f);
        public ClampedFloatParameter contrast = new ClampedFloatParameter(0f, -100f, 100f);
        public ColorParameter colorFilter = new ColorParameter(new Color(1f, 1f, 1f, 1f), true, false, true);
        public ClampedFloatParameter hueShift = new ClampedFloatParameter(0f, -180f, 180f);
        public ClampedFloatParameter saturation = new ClampedFloatParameter(0f, -100f, 100f);
        public bool IsActive()
        {
            Color c = colorFilter.value;
            return postExposure.value != 0f || contrast.value != 0f || c.r != 1f || c.g != 1f || c.b != 1f || hueShift.value != 0f || saturation.value != 0f;
        }
        public bool IsTileCompatible() { return true; }
    }

    [Serializable, VolumeComponentMenu("Post-processing/Color Lookup")]
    public sealed class ColorLookup : VolumeComponent, IPostProcessComponent
    {
        public TextureParameter texture = new TextureParameter(null);
        public ClampedFloatParameter contribution = new ClampedFloatParameter(0f, 0f, 1f);
        /// <summary>
        /// In URP this also checks that the texture has a valid lookup-table layout for the
        /// pipeline asset's LUT size. Here any texture that is not null passes, as long as
        /// contribution is above zero.
        /// </summary>
        public bool IsActive() { return contribution.value > 0f && texture.value != null; }
        public bool IsTileCompatible() { return true; }
    }

    public enum DepthOfFieldMode { Off, Gaussian, Bokeh }
    [Serializable] public sealed class DepthOfFieldModeParameter : VolumeParameter<DepthOfFieldMode> { public DepthOfFieldModeParameter(DepthOfFieldMode value, bool overrideState = false) : base(value, overrideState) { } }

    [Serializable, VolumeComponentMenu("Post-processing/Depth Of Field")]
    public sealed class DepthOfField : VolumeComponent, IPostProcessComponent
    {
        public DepthOfFieldModeParameter mode = new DepthOfFieldModeParameter(DepthOfFieldMode.Off);
        public MinFloatParameter gaussianStart = new MinFloatParameter(10f, 0f);
        public MinFloatParameter gaussianEnd = new MinFloatParameter(30f, 0f);
        public ClampedFloatParameter gaussianMaxRadius = new ClampedFloatParameter(1f, 0.5f, 1.5f);
        public BoolParameter highQualitySampling = new BoolParameter(false);
        public MinFloatParameter focusDistance = new MinFloatParameter(10f, 0.1f);
        public ClampedFloatParameter aperture = new ClampedFloatParameter(5.6f, 1f, 32f);
        public ClampedFloatParameter focalLength = new ClampedFloatParameter(50f, 1f, 300f);
        public ClampedIntParameter bladeCount = new ClampedIntParameter(5, 3, 9);
        public ClampedFloatParameter bladeCurvature = new ClampedFloatParameter(1f, 0f, 1f);
        public ClampedFloatParameter bladeRotation = new ClampedFloatParameter(0f, -180f, 180f);
        public bool IsActive() { return mode.value != DepthOfFieldMode.Off; }
        public bool IsTileCompatible() { return false; }
    }

    public enum MotionBlurMode { CameraOnly, CameraAndObjects }
    public enum MotionBlurQuality { Low, Medium, High }
    [Serializable] public sealed class MotionBlurModeParameter : VolumeParameter<MotionBlurMode> { public MotionBlurModeParameter(MotionBlurMode value, bool overrideState = false) : base(value, overrideState) { } }
    [Serializable] public sealed class MotionBlurQualityParameter : VolumeParameter<MotionBlurQuality> { public MotionBlurQualityParameter(MotionBlurQuality value, bool overrideState = false) : base(value, overrideState) { } }

    [Serializable, VolumeComponentMenu("Post-processing/Motion Blur")]
    public sealed class MotionBlur : VolumeComponent, IPostProcessComponent
    {
        public MotionBlurModeParameter mode = new MotionBlurModeParameter(MotionBlurMode.CameraOnly);
        public MotionBlurQualityParameter quality = new MotionBlurQualityParameter(MotionBlurQuality.Low);
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
        public ClampedFloatParameter clamp = new ClampedFloatParameter(0.05f, 0f, 0.2f);
        public bool IsActive() { return intensity.value > 0f && mode.value == MotionBlurMode.CameraOnly; }
        public bool IsTileCompatible() { return false; }
    }

    [Serializable, VolumeComponentMenu("Post-processing/Vignette")]
    public sealed class Vignette : VolumeComponent, IPostProcessComponent
    {
        public ColorParameter color = new ColorParameter(new Color(0f, 0f, 0f, 1f), false, false, true);
        public Vector2Parameter center = new Vector2Parameter(new Vector2(0.5f, 0.5f));
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
        public ClampedFloatParameter smoothness = new ClampedFloatParameter(0.2f, 0.01f, 1f);
        public BoolParameter rounded = new BoolParameter(false);
        public bool IsActive() { return intensity.value > 0f; }
        public bool IsTileCompatible() { return true; }
    }

    public enum TonemappingMode { None, Neutral, ACES }
    [Serializable] public sealed class TonemappingModeParameter : VolumeParameter<TonemappingMode> { public TonemappingModeParameter(TonemappingMode value, bool overrideState = false) : base(value, overrideState) { } }

    [Serializable, VolumeComponentMenu("Post-processing/Tonemapping")]
    public sealed class Tonemapping : VolumeComponent, IPostProcessComponent
    {
        public TonemappingModeParameter mode = new TonemappingModeParameter(TonemappingMode.None);
        public bool IsActive() { return mode.value != TonemappingMode.None; }
        public bool IsTileCompatible() { return true; }
    }

    [Serializable, VolumeComponentMenu("Post-processing/Chromatic Aberration")]
    public sealed class ChromaticAberration : VolumeComponent, IPostProcessComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
        public bool IsActive() { return intensity.value > 0f; }
        public bool IsTileCompatible() { return false; }
    }

    [Serializable, VolumeComponentMenu("Post-processing/White Balance")]
    public sealed class WhiteBalance : VolumeComponent, IPostProcessComponent
    {
        public ClampedFloatParameter temperature = new ClampedFloatParameter(0f, -100f, 100f);
        public ClampedFloatParameter tint = new ClampedFloatParameter(0f, -100f, 100f);
        public bool IsActive() { return temperature.value != 0f || tint.value != 0f; }
        public bool IsTileCompatible() { return true; }
    }

    [Serializable, VolumeComponentMenu("Post-processing/Lens Distortion")]
    public sealed class LensDistortion : VolumeComponent, IPostProcessComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, -1f, 1f);
        public ClampedFloatParameter xMultiplier = new ClampedFloatParameter(1f, 0f, 1f);
        public ClampedFloatParameter yMultiplier = new ClampedFloatParameter(1f, 0f, 1f);
        public Vector2Parameter center = new Vector2Parameter(new Vector2(0.5f, 0.5f));
        public ClampedFloatParameter scale = new ClampedFloatParameter(1f, 0.01f, 5f);
        public bool IsActive() { return Mathf.Abs(intensity.value) > 0f && (xMultiplier.value > 0f || yMultiplier.value > 0f); }
        public bool IsTileCompatible() { return false; }
    }

    // ---- Renderer features ----

    public enum RenderPassEvent
    {
        BeforeRendering = 0, BeforeRenderingShadows = 50, AfterRenderingShadows = 100, BeforeRenderingPrePasses = 150, AfterRenderingPrePasses = 200,
        BeforeRenderingOpaques = 250, AfterRenderingOpaques = 300, BeforeRenderingSkybox = 350, AfterRenderingSkybox = 400,
        BeforeRenderingTransparents = 450, AfterRenderingTransparents = 500, BeforeRenderingPostProcessing = 550, AfterRenderingPostProcessing = 600, AfterRendering = 1000
    }

    public struct CameraData
    {
        public Camera camera;
        public CameraRenderType renderType;
        public bool isSceneViewCamera;
        public float renderScale;
    }

    public struct RenderingData
    {
        public CameraData cameraData;
        public bool postProcessingEnabled;
    }

    /// <summary>A pass a renderer runs; Execute is called by the pipeline (not here).</summary>
    public abstract class ScriptableRenderPass
    {
        public RenderPassEvent renderPassEvent { get; set; } = RenderPassEvent.AfterRenderingOpaques;
        public virtual void OnCameraSetup(CommandBuffer cmd, ref RenderingData renderingData) { }
        public virtual void OnCameraCleanup(CommandBuffer cmd) { }
        public abstract void Execute(ScriptableRenderContext context, ref RenderingData renderingData);
    }

    /// <summary>Collects the passes enqueued for a frame.</summary>
    public abstract class ScriptableRenderer
    {
        readonly List<ScriptableRenderPass> m_ActivePasses = new List<ScriptableRenderPass>();
        public IReadOnlyList<ScriptableRenderPass> activeRenderPassQueue { get { return m_ActivePasses; } }
        public void EnqueuePass(ScriptableRenderPass pass) { m_ActivePasses.Add(pass); }
        public void ClearPasses() { m_ActivePasses.Clear(); }
    }

    public abstract class ScriptableRendererFeature : ScriptableObject, IDisposable
    {
        [SerializeField] bool m_Active = true;
        public bool isActive { get { return m_Active; } }
        /// <summary>
        /// In URP the base class calls Create from OnEnable and OnValidate. This stub has neither,
        /// so Create runs only when some caller invokes it explicitly.
        /// </summary>
        public abstract void Create();
        public abstract void AddRenderPasses(ScriptableRenderer renderer, ref RenderingData renderingData);
        public void SetActive(bool active) { m_Active = active; }
        public void Dispose() { Dispose(true); }
        protected virtual void Dispose(bool disposing) { }
    }
}

namespace UnityEngine.Experimental.Rendering.Universal
{
    using UnityEngine.Rendering;
    using UnityEngine.Rendering.Universal;

    /// <summary>Renders objects of chosen layers at a given pass event.</summary>
    public class RenderObjects : ScriptableRendererFeature
    {
        public RenderPassEvent renderPassEvent = RenderPassEvent.AfterRenderingOpaques;
        public override void Create() { }
        /// <summary>
        /// In URP this feature builds a render pass from its settings in Create and enqueues that
        /// pass here. Both bodies are empty in this stub, so the renderer's pass queue never gains
        /// a pass from this feature.
        /// </summary>
        public override void AddRenderPasses(ScriptableRenderer renderer, ref RenderingData renderingData) { }
    }
}
