// Stand-in for UnityEngine.Rendering (non-URP): enums, mesh layout types, GraphicsSettings, CommandBuffer.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
    public enum ReflectionProbeUsage { Off, BlendProbes, BlendProbesAndSkybox, Simple }
    public enum LightProbeUsage { Off = 0, BlendProbes = 1, UseProxyVolume = 2, CustomProvided = 4 }
    public enum TextureDimension { Unknown = -1, None = 0, Any = 1, Tex2D = 2, Tex3D = 3, Cube = 4, Tex2DArray = 5, CubeArray = 6 }
    public enum IndexFormat { UInt16, UInt32 }
    public enum CompareFunction { Disabled, Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }
    public enum BlendMode { Zero, One, DstColor, SrcColor, OneMinusDstColor, SrcAlpha, OneMinusSrcColor, DstAlpha, OneMinusDstAlpha, SrcAlphaSaturate, OneMinusSrcAlpha }
    public enum CullMode { Off, Front, Back }
    public enum RenderQueue { Background = 1000, Geometry = 2000, AlphaTest = 2450, GeometryLast = 2500, Transparent = 3000, Overlay = 4000 }
    public enum DefaultReflectionMode { Skybox, Custom }
    public enum ReflectionProbeMode { Baked, Realtime, Custom }
    public enum ReflectionProbeRefreshMode { OnAwake, EveryFrame, ViaScripting }
    public enum ReflectionProbeTimeSlicingMode { AllFacesAtOnce, IndividualFaces, NoTimeSlicing }
    public enum LightShadowResolution { FromQualitySettings = -1, Low, Medium, High, VeryHigh }
    public enum OpaqueSortMode { Default, FrontToBack, NoDistanceSort }

    public enum CameraEvent { BeforeDepthTexture, AfterDepthTexture, BeforeDepthNormalsTexture, AfterDepthNormalsTexture, BeforeGBuffer, AfterGBuffer, BeforeLighting, AfterLighting, BeforeFinalPass, AfterFinalPass, BeforeForwardOpaque, AfterForwardOpaque, BeforeImageEffectsOpaque, AfterImageEffectsOpaque, BeforeSkybox, AfterSkybox, BeforeForwardAlpha, AfterForwardAlpha, BeforeImageEffects, AfterImageEffects, AfterEverything }

    [Flags]
    public enum MeshUpdateFlags { Default = 0, DontValidateIndices = 1, DontResetBoneBounds = 2, DontNotifyMeshUsers = 4, DontRecalculateBounds = 8 }

    public enum VertexAttribute { Position, Normal, Tangent, Color, TexCoord0, TexCoord1, TexCoord2, TexCoord3, TexCoord4, TexCoord5, TexCoord6, TexCoord7, BlendWeight, BlendIndices }
    public enum VertexAttributeFormat { Float32, Float16, UNorm8, SNorm8, UNorm16, SNorm16, UInt8, SInt8, UInt16, SInt16, UInt32, SInt32 }

    public struct VertexAttributeDescriptor
    {
        public VertexAttribute attribute { get; set; }
        public VertexAttributeFormat format { get; set; }
        public int dimension { get; set; }
        public int stream { get; set; }

        public VertexAttributeDescriptor(VertexAttribute attribute = VertexAttribute.Position, VertexAttributeFormat format = VertexAttributeFormat.Float32, int dimension = 3, int stream = 0)
        {
            this.attribute = attribute; this.format = format; this.dimension = dimension; this.stream = stream;
        }

        /// <summary>Size in bytes of one value of this attribute.</summary>
        internal int ByteSize
        {
            get
            {
                switch (format)
                {
                    case VertexAttributeFormat.Float32: case VertexAttributeFormat.UInt32: case VertexAttributeFormat.SInt32: return 4 * dimension;
                    case VertexAttributeFormat.Float16: case VertexAttributeFormat.UNorm16: case VertexAttributeFormat.SNorm16:
                    case VertexAttributeFormat.UInt16: case VertexAttributeFormat.SInt16: return 2 * dimension;
                    default: return dimension;
                }
            }
        }
    }

    public struct SubMeshDescriptor
    {
        public Bounds bounds { get; set; }
        public MeshTopology topology { get; set; }
        public int indexStart { get; set; }
        public int indexCount { get; set; }
        public int baseVertex { get; set; }
        public int firstVertex { get; set; }
        public int vertexCount { get; set; }

        public SubMeshDescriptor(int indexStart, int indexCount, MeshTopology topology = MeshTopology.Triangles)
        {
            this.indexStart = indexStart; this.indexCount = indexCount; this.topology = topology;
            bounds = default; baseVertex = 0; firstVertex = 0; vertexCount = 0;
        }
    }

    public class RenderPipelineAsset : ScriptableObject
    {
    }

    public static class GraphicsSettings
    {
        public static RenderPipelineAsset renderPipelineAsset { get; set; }
        public static RenderPipelineAsset defaultRenderPipeline { get => renderPipelineAsset; set => renderPipelineAsset = value; }
        public static RenderPipelineAsset currentRenderPipeline => QualitySettings.renderPipeline ?? renderPipelineAsset;
        public static bool useScriptableRenderPipelineBatching { get; set; } = true;
        public static bool lightsUseLinearIntensity { get; set; }
    }

    public struct ScriptableRenderContext
    {
    }

    public static class RenderPipelineManager
    {
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;
        public static event Action<ScriptableRenderContext, Camera> endCameraRendering;
        public static event Action<ScriptableRenderContext, Camera[]> beginFrameRendering;
        public static event Action<ScriptableRenderContext, Camera[]> endFrameRendering;

        /// <summary>Lets a host raise the per-camera callbacks (nothing renders here).</summary>
        public static void RaiseCameraRendering(Camera camera)
        {
            beginCameraRendering?.Invoke(default, camera);
            endCameraRendering?.Invoke(default, camera);
        }

        public static void RaiseFrameRendering(Camera[] cameras)
        {
            beginFrameRendering?.Invoke(default, cameras);
            endFrameRendering?.Invoke(default, cameras);
        }
    }

    /// <summary>Records command names; nothing is executed.</summary>
    public class CommandBuffer : IDisposable
    {
        public string name { get; set; }
        public readonly List<string> commands = new List<string>();
        /// <summary>
        /// In Unity this is the size of the recorded buffer in bytes. This stub returns the number
        /// of recorded command names instead.
        /// </summary>
        public int sizeInBytes => commands.Count;
        public void Clear() => commands.Clear();
        public void Release() => commands.Clear();
        public void Dispose() => commands.Clear();
        public void Blit(Texture source, RenderTexture dest) => commands.Add("Blit");
        public void Blit(Texture source, RenderTexture dest, Material mat) => commands.Add("Blit");
        /// <summary>
        /// In Unity these setters only record a command, and the global shader value changes when
        /// the buffer is executed. This stub records the name and also sets the global through
        /// Shader at once, so the value changes even if the buffer is never run.
        /// </summary>
        public void SetGlobalFloat(string name, float value) { commands.Add("SetGlobalFloat"); Shader.SetGlobalFloat(name, value); }
        public void SetGlobalFloat(int id, float value) { commands.Add("SetGlobalFloat"); Shader.SetGlobalFloat(id, value); }
        public void SetGlobalVector(int id, Vector4 value) { commands.Add("SetGlobalVector"); Shader.SetGlobalVector(id, value); }
        public void SetGlobalTexture(int id, Texture value) { commands.Add("SetGlobalTexture"); Shader.SetGlobalTexture(id, value); }
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material) => commands.Add("DrawMesh");
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex, int shaderPass) => commands.Add("DrawMesh");
        public void DrawRenderer(Renderer renderer, Material material) => commands.Add("DrawRenderer");
        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex, int shaderPass) => commands.Add("DrawRenderer");
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        None = 0, R8_SRGB = 1, R8G8_SRGB = 2, R8G8B8_SRGB = 3, R8G8B8A8_SRGB = 4, R8_UNorm = 5, R8G8_UNorm = 6, R8G8B8_UNorm = 7, R8G8B8A8_UNorm = 8,
        R16_SFloat = 45, R16G16B16A16_SFloat = 48, R32_SFloat = 49, R32G32B32A32_SFloat = 52, B8G8R8A8_SRGB = 58, B8G8R8A8_UNorm = 59,
    }
}
