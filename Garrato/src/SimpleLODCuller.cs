/*
 * Hides the renderers under this object when the camera is farther than a cull distance from a
 * reference point, and shows them again once it comes back within range. It toggles
 * forceRenderingOff rather than deactivating objects. The base distance comes from a custom value
 * or from the game's graphics settings and is read once in Start. Each frame that distance is
 * scaled by the quality LOD bias.
 */
using Garrato;
using Unity.Profiling;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// Culls children based on simple distance check
    /// Use for not too expensive objects
    /// </summary>
    public class SimpleLODCuller : MonoBehaviour
    {
        private static readonly ProfilerMarker initializeMarker = new ProfilerMarker("Simple Culler Initialize");
        private static readonly ProfilerMarker setCullMarker = new ProfilerMarker("Simple Culler Update Cull");

        public float cullDistanceMultiplier = 1;
        public AdvancedGraphicsOptions.CullDistanceTypes distantType;

        /// <summary>
        /// Read only when distantType is custom.
        /// </summary>
        [FloatRange(0, 1)]
        public AdvancedGraphicsOptions.CullDistance customCullDistance;

        /// <summary>
        /// Optional; when it is null, distances are measured from this object's own position.
        /// </summary>
        public Transform cullPoint;
        /// <summary>
        /// Renderers on these transforms or anywhere beneath them are never culled.
        /// </summary>
        public Transform[] ignoreTransforms;

        /// <summary>
        /// All renderers in all children
        /// </summary>
        private Renderer[] renderers;

        private float cullDistance;

        /// <summary>
        /// Holds the state last applied, so SetCull runs only when the state changes.
        /// </summary>
        private bool isCulled;

        private AdvancedGraphicsOptions.CullDistance GetDistanceValue()
        {
            if (distantType == AdvancedGraphicsOptions.CullDistanceTypes.custom)
            {
                return customCullDistance;
            }
            return DefaultGameSettingsAsset.Instance.advancedGraphicOptions.GetLODCullDistance(distantType);
        }

        private void Start()
        {
            name = name + " (Simple Culled)";

            // Read once here, so later changes to the settings or to customCullDistance take
            // effect only if Start runs again.
            cullDistance = GetDistanceValue().cullDistance;

            using (initializeMarker.Auto())
            {
                renderers = GetRenderersInChildren();
            }
        }

        private void Update()
        {
            // A lodBias below 1 is raised to 1, so a low bias never shrinks the distance; a
            // distance of 50 with bias 2 culls beyond 100.
            float distanceWithOptionsLOD = cullDistance * Mathf.Max(1, QualitySettings.lodBias);
            float distance = Vector3.Distance(cullPoint != null ? cullPoint.position : transform.position, CameraManager.CurrentCameraPosition);

            // At exactly the threshold neither branch runs, so the current state is kept.
            if ((distance > distanceWithOptionsLOD) && !isCulled)
            {
                SetCull(true);
            }
            else
            if ((distance < distanceWithOptionsLOD) && isCulled)
            {
                SetCull(false);
            }
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.green;
            // The gizmo shows the distance without the LOD bias, and it reads the settings on
            // every call.
            Gizmos.DrawWireSphere(cullPoint != null ? cullPoint.position : transform.position, GetDistanceValue().cullDistance);
        }

        private void SetCull(bool culled)
        {
            isCulled = culled;
            for (int i = 0; i < renderers.Length; i++)
            {
                // Skips entries nulled out as ignored, as well as renderers destroyed since Start.
                if (renderers[i] == null)
                    continue;

                renderers[i].forceRenderingOff = culled;
            }
        }

        private Renderer[] GetRenderersInChildren()
        {
            Renderer[] renderers = GetComponentsInChildren<Renderer>();
            // Ignored renderers are set to null in place instead of being removed. IsChildOf also
            // matches the ignore transform itself. Renderers added after Start are never part of
            // this array.
            if (ignoreTransforms.Length > 0)
            {
                for (int i = 0; i < renderers.Length; i++)
                {
                    foreach (Transform ignoreTransform in ignoreTransforms)
                    {
                        if (renderers[i].transform.IsChildOf(ignoreTransform))
                        {
                            renderers[i] = null;
                            break;
                        }
                    }
                }
            }
            return renderers;
        }
    }
}
