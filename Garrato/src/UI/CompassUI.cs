/*
 * Turns the compass opposite to the current camera's yaw each frame, but only while a player
 * character exists.
 */
using UnityEngine;

namespace Garrato.UI
{
    public class CompassUI : MonoBehaviour
    {
        void Update()
        {
            if (PlayerCharacter.instance != null)
            {
                transform.rotation = Quaternion.Euler(new Vector3(0, 0, -CameraManager.CurrentCamera.transform.rotation.eulerAngles.y));
            }
        }
    }
}
