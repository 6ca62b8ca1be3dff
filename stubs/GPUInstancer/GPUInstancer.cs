// Stand-in for GPU Instancer: manager, prototypes, runtime data and buffer utilities. Data objects hold what is set; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace GPUInstancer
{
    [System.Serializable]
    public class GPUInstancerPrototype
    {
        public GameObject prefabObject;
        public bool isShadowCasting = true;
        public bool useCustomShadowDistance;
        public float shadowDistance;
        public float[] shadowLODMap = new float[] { 0, 4, 0, 0, 1, 5, 0, 0, 2, 6, 0, 0, 3, 7, 0, 0 };
        public float maxDistance = 500f;
        public float minDistance;
        public float lodBiasAdjustment = 1f;
        public bool isFrustumCulling = true;
        public bool isOcclusionCulling = true;
        public bool enableRuntimeModifications;

        public override string ToString() => prefabObject != null ? prefabObject.name : base.ToString();
    }

    public class GPUInstancerRenderer
    {
        public Mesh mesh;
        public List<Material> materials = new List<Material>();
        public MaterialPropertyBlock mpb = new MaterialPropertyBlock();
        public MaterialPropertyBlock shadowMPB = new MaterialPropertyBlock();
        public Matrix4x4 transformOffset = Matrix4x4.identity;
        public int layer;
        public bool castShadows = true;
        public bool receiveShadows = true;
    }

    public class GPUInstancerPrototypeLOD
    {
        public List<GPUInstancerRenderer> renderers = new List<GPUInstancerRenderer>();
        public int argsBufferOffset;
        public bool excludeFromShadowPass;
    }

    /// <summary>Per-prototype instance data: matrices, counts and the (CPU-side) indirect args.</summary>
    public class GPUInstancerRuntimeData
    {
        public GPUInstancerPrototype prototype;
        public List<GPUInstancerPrototypeLOD> instanceLODs = new List<GPUInstancerPrototypeLOD>();
        public Matrix4x4[] instanceDataArray = new Matrix4x4[0];
        public int instanceCount;
        public int bufferSize;
        public uint[] args;
        public uint[] shadowArgs;
        public bool hasShadowCasterBuffer;
        public Material shadowCasterMaterial;
        public bool buffersInitialized;

        public GPUInstancerRuntimeData(GPUInstancerPrototype prototype)
        {
            this.prototype = prototype;
        }

        /// <summary>One LOD level made from the prototype prefab's renderers (with their meshes and materials).</summary>
        public bool CreateRenderersFromGameObject(GPUInstancerPrototype prototype, bool disableRenderers = false)
        {
            // Unlike GPU Instancer, which can read a LODGroup into one level per LOD, this always
            // builds a single level from every child MeshRenderer and ignores disableRenderers.
            instanceLODs.Clear();
            if (prototype == null || prototype.prefabObject == null) return false;
            var lod = new GPUInstancerPrototypeLOD();
            foreach (MeshRenderer mr in prototype.prefabObject.GetComponentsInChildren<MeshRenderer>())
            {
                MeshFilter mf = mr.GetComponent<MeshFilter>();
                var r = new GPUInstancerRenderer
                {
                    mesh = mf != null ? mf.sharedMesh : null,
                    materials = new List<Material>(mr.sharedMaterials),
                    layer = mr.gameObject.layer
                };
                lod.renderers.Add(r);
            }
            instanceLODs.Add(lod);
            return lod.renderers.Count > 0;
        }
    }

    /// <summary>Base of instancing managers: holds the prototypes and their runtime data.</summary>
    public abstract class GPUInstancerManager : MonoBehaviour
    {
        public static bool showRenderedAmount;
        public static readonly List<GPUInstancerManager> activeManagerList = new List<GPUInstancerManager>();

        public List<GPUInstancerPrototype> prototypeList = new List<GPUInstancerPrototype>();
        public List<GPUInstancerRuntimeData> runtimeDataList;
        public Dictionary<GPUInstancerPrototype, GPUInstancerRuntimeData> runtimeDataDictionary;
        public bool isInitialized;
        public bool autoSelectCamera = true;
        public Camera cameraData;
        /// Worker threads the manager started and that are still running.
        public List<System.Threading.Thread> activeThreads = new List<System.Threading.Thread>();

        public virtual void Awake() { }

        public virtual void OnEnable()
        {
            if (!activeManagerList.Contains(this)) activeManagerList.Add(this);
        }

        public virtual void OnDisable()
        {
            activeManagerList.Remove(this);
            ClearInstancingData();
        }

        public virtual void Update() { }

        public void SetCamera(Camera camera) { cameraData = camera; }

        /// <summary>Clears the prototype list when forced; subclasses add their prototypes after.</summary>
        public virtual void GeneratePrototypes(bool forceNew = false)
        {
            if (forceNew || prototypeList == null) prototypeList = new List<GPUInstancerPrototype>();
        }

        public virtual void InitializeRuntimeDataAndBuffers(bool forceNew = true)
        {
            if (forceNew || runtimeDataList == null)
            {
                ClearInstancingData();
                runtimeDataList = new List<GPUInstancerRuntimeData>();
                runtimeDataDictionary = new Dictionary<GPUInstancerPrototype, GPUInstancerRuntimeData>();
            }
        }

        public virtual void ClearInstancingData()
        {
            if (runtimeDataList != null)
            {
                foreach (GPUInstancerRuntimeData rd in runtimeDataList) GPUInstancerUtility.ReleaseInstanceBuffers(rd);
            }
            isInitialized = false;
        }
    }

    public static class GPUInstancerUtility
    {
        /// <summary>
        /// No GPU buffers exist here to release: only the CPU arrays are dropped and the flag
        /// cleared, unlike the asset, which releases its ComputeBuffers.
        /// </summary>
        public static void ReleaseInstanceBuffers(GPUInstancerRuntimeData runtimeData)
        {
            if (runtimeData == null) return;
            runtimeData.buffersInitialized = false;
            runtimeData.args = null;
            runtimeData.shadowArgs = null;
        }

        /// <summary>Builds the indirect args: five uints per renderer of each LOD (index count, instance count, ...).</summary>
        public static void InitializeGPUBuffer(GPUInstancerRuntimeData runtimeData)
        {
            // The asset uploads instance matrices and these args to GPU ComputeBuffers. Here only
            // uint arrays are filled, using the index count of each mesh's first submesh. Start
            // index, base vertex and start instance are left at zero.
            if (runtimeData == null) return;
            int offset = 0;
            var args = new List<uint>();
            foreach (GPUInstancerPrototypeLOD lod in runtimeData.instanceLODs)
            {
                lod.argsBufferOffset = offset;
                foreach (GPUInstancerRenderer r in lod.renderers)
                {
                    args.Add(r.mesh != null ? r.mesh.GetIndexCount(0) : 0u);
                    args.Add((uint)runtimeData.instanceCount);
                    args.Add(0u);
                    args.Add(0u);
                    args.Add(0u);
                    offset += 5;
                }
            }
            runtimeData.args = args.ToArray();
            runtimeData.shadowArgs = runtimeData.hasShadowCasterBuffer ? args.ToArray() : new uint[0];
            runtimeData.buffersInitialized = true;
        }

        /// <summary>Would make instanced variants of the prototype's shaders; none are needed here.</summary>
        public static void GenerateInstancedShadersForGameObject(GPUInstancerPrototype prototype) { }
    }

    /// <summary>Builds the Hi-Z depth buffer used for occlusion culling (enabled flag only here).</summary>
    public class GPUInstancerHiZOcclusionGenerator : MonoBehaviour
    {
        public bool debuggerEnabled;
        public Camera mainCamera;
    }
}
