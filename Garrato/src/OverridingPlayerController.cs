/*
 * Leaves movement to other code: UpdateMovement does nothing, so only the camera pivot turns with
 * the mouse.
 */
using UnityEngine;

namespace Garrato
{
    [CreateAssetMenu(menuName = "Garrato/Player Controller/Overriding Player Controller")]
    public class OverridingPlayerController : PlayerController
    {
        protected override void RotateView()
        {
            player.inputManager.mouseLook.LookRotation(CameraPivot, 1f);
        }

        protected override void UpdateMovement()
        {

        }
    }
}
