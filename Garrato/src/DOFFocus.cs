/*
 * Drives the URP depth-of-field override on this object's Volume profile, so that focus can follow
 * a world-space point. SetFocus measures the distance from CameraManager.CurrentCamera to that
 * point. It then switches the override to Bokeh and sets focus distance and focal length from that
 * distance. Enable and Disable toggle the override's active flag, and all three methods do nothing
 * when no override can be found.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace Garrato
{
    public class DOFFocus : MonoBehaviour
    {
        public DepthOfField depthOfField;
        /// <summary>
        /// Lazy lookup: on first use it fetches the DepthOfField override from the Volume on the
        /// same GameObject through sharedProfile, so the changes apply to the shared profile asset.
        /// While none is found it returns null and retries on each access.
        /// </summary>
        protected DepthOfField DepthofField
        {
            get
            {
                if (depthOfField == null)
                {
                    if (!GetComponent<Volume>().sharedProfile.TryGet(out depthOfField))
                    {
                        return null;
                    }
                }

                return depthOfField;
            }
        }

        public float lengthMult = 80f; // Length Multiplier (multiplier that affects the focal length)
        public float lengthAdd = 30; // Length Add (adds to the focal length)

        public void SetFocus(Vector3 worldPosition) 
        {
            if (DepthofField == null) 
            {
                return;
            }

            if (CameraManager.CurrentCamera == null)
            {
                return;
            }

            float distance = Vector3.Distance(worldPosition, CameraManager.CurrentCamera.transform.position);
            DepthofField.mode.value = DepthOfFieldMode.Bokeh;
            DepthofField.focusDistance.value = distance;
            // Focal length grows linearly with distance. For example, a point 2 units away gives 2
            // * 80 + 30 = 190.
            DepthofField.focalLength.value = distance * lengthMult + lengthAdd;
        }

        public void DisableEffect()
        {
            if (DepthofField == null)
            {
                return;
            }

            // The field is used directly because the getter above has just confirmed that it is
            // non-null.
            depthOfField.active = false;
        }

        public void EnableEffect()
        {
            if (DepthofField == null)
            {
                return;
            }

            depthOfField.active = true;

        }
    }
}
