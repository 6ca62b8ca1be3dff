/*
 * Each frame, once a game instance and a current camera exist, places this object at the camera's
 * position plus a fixed offset, leaving its rotation untouched.
 */
using UnityEngine;

namespace Garrato
{
    public class FollowPlayer : MonoBehaviour
    {
        public Vector3 offset;

        private void Update()
        {
            if (GarratoGame.instance != null && CameraManager.CurrentCamera != null)
            {
                transform.position = CameraManager.CurrentCamera.transform.position + offset;
            }
        }
    }
}
