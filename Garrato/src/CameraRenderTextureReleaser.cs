/*
 * On destruction, detaches any render texture from a Camera on the same object.
 */
using UnityEngine;

namespace Garrato
{
    public class CameraRenderTextureReleaser : MonoBehaviour
    {
        public void OnDestroy()
        {
            Camera cam = GetComponent<Camera>();
            if(cam != null)
            {
                cam.targetTexture = null;
            }
        }
    }
}
