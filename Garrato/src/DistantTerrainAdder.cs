/*
 * Builds a separate GameObject that reproduces this object's meshes. BuildPrefab creates a root
 * with the same world transform, then, depending on mode, copies this object's own renderer, its
 * child renderers or both. Each copy shares the source materials, has shadows and probes turned
 * off by SetupRenderer, and gets its mesh through AddSerializedMesh. Awake is separate from that
 * path: with disableWhenClose set, the source object deactivates itself when it wakes.
 */
using UnityEngine;
using System.Linq;
using Garrato;

namespace Garrato
{
    public class DistantTerrainAdder : MonoBehaviour
    {
        public DistantTerrainMode mode;
        public bool isSuperDistant = false;
        public bool disableWhenClose = false;
        public bool forceActivateMesh = false;

        void Awake()
        {
            if (disableWhenClose)
            {
                gameObject.SetActive(false);
            }
        }

        void SetupRenderer(MeshRenderer renderer)
        {
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            renderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            renderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
        }

        public GameObject BuildPrefab()
        {
            GameObject distantObject = new GameObject();
            distantObject.name = "Distant Object: " + this.gameObject.name;
            distantObject.transform.position = transform.position;
            distantObject.transform.rotation = transform.rotation;
            // The new object has no parent, so the source's world scale becomes its local scale;
            // for example, local scale 2 under a parent scaled 3 yields 6.
            distantObject.transform.localScale = transform.lossyScale;

            if (mode == DistantTerrainMode.onlySelf || mode == DistantTerrainMode.both)
            {
                var meshRenderer = transform.GetComponent<MeshRenderer>();
                var meshFilter = transform.GetComponent<MeshFilter>();

                // The materials are copied and the mesh is stored through MeshSerializer.
                if (meshRenderer != null && meshFilter != null)
                {
                    var newRenderer = distantObject.AddComponent<MeshRenderer>();
                    if (forceActivateMesh)
                    {
                        newRenderer.enabled = true;
                    }
                    newRenderer.sharedMaterials = meshRenderer.sharedMaterials;
                    SetupRenderer(newRenderer);
                    AddSerializedMesh(meshFilter.sharedMesh, distantObject);
                }
            }

            if (mode == DistantTerrainMode.onlyChildren || mode == DistantTerrainMode.both)
            {
                // GetComponentsInChildren also returns this object's own renderer, which is why
                // the self check follows.
                var children = transform.GetComponentsInChildren<MeshRenderer>();
                for (int i = 0; i < children.Length; i++)
                {
                    var child = children[i];
                    if (child.gameObject == gameObject)
                    {
                        continue;
                    }

                    if (child.gameObject.GetComponent<MeshFilter>() == null)
                    {
                        continue;
                    }
                    if (!child.gameObject.activeInHierarchy)
                    {
                        continue;
                    }

                    // The LOD group is looked up from this object and its parents, not from the
                    // child, so the same group is checked for every child.
                    var parentLODGroup = GetComponentInParent<LODGroup>();
                    if (parentLODGroup != null)
                    {
                        var lods = parentLODGroup.GetLODs().ToList();
                        var isVisibleInBestLOD = lods.Exists(l => l.renderers.ToList().Exists(r => r == child));
                        var isVisibleInLowestLOD = lods[lods.Count - 1].renderers.ToList().Exists(r => r == child);
                        // Skips renderers that belong to some LOD level but not to the last one,
                        // and keeps renderers outside the group or in the last level. For example,
                        // with three levels a renderer only in LOD0 is skipped and one in LOD2 is
                        // copied.
                        if (isVisibleInBestLOD && !isVisibleInLowestLOD)
                        {
                            continue;
                        }
                    }

                    // Each child copy is parented under the root and then placed at the child's
                    // world position and rotation. Its scale is the child's local scale.
                    var childRender = new GameObject() { name = "Distant Renderer", transform = { parent = distantObject.transform, position = child.gameObject.transform.position, rotation = child.gameObject.transform.rotation, localScale = child.gameObject.transform.localScale } }.AddComponent<MeshRenderer>();
                    childRender.sharedMaterials = child.sharedMaterials;
                    SetupRenderer(childRender);
                    AddSerializedMesh(child.gameObject.GetComponent<MeshFilter>().sharedMesh, childRender.gameObject);
                }
            }
            return distantObject;
        }

        void AddSerializedMesh(Mesh mesh, GameObject obj)
        {
            if (obj.GetComponent<MeshFilter>() == null)
            {
                obj.AddComponent<MeshFilter>();
            }

            obj.AddComponent<MeshSerializer>().Serialize(mesh);
        }

        public enum DistantTerrainMode
        {
            /// <summary>
            /// Being first, both is the default value of a new mode field.
            /// </summary>
            both,
            onlySelf,
            onlyChildren
        }
    }
}
