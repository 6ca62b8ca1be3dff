/*
 * Sets occlusion culling once in Awake on a Camera on the same object: always on in the editor,
 * and in a built player it follows the build info, or is off when there is none.
 */
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// Turns off occlusion culling for builds if build config says to disable
    /// </summary>
    public class OcclusionCullerSwitch : MonoBehaviour
    {
        private void Awake()
        {
            Camera c = GetComponent<Camera>();

            if(c == null)
            {
                return;
            }

            if(Application.isEditor)
            {
                c.useOcclusionCulling = true;
            }
            else if(GarratoMaster.Instance.buildInfo == null)
            {
                c.useOcclusionCulling = false;
            }
            else
            {
                c.useOcclusionCulling = GarratoMaster.Instance.buildInfo.enableOcclusion;
            }
        }
    }
}
