/*
 * Free-look mode. Mouse look turns the current camera's own transform instead of the pivot.
 * Setting rotation turns only the player transform and leaves the mouse look state as it is.
 */
using UnityEngine;

namespace Garrato
{
    [CreateAssetMenu(menuName = "Garrato/Player Controller/Free Player Controller")]
    public class FreePlayerController : PlayerController
    {
        public override void Init(PlayerCharacter player, bool firstPerson)
        {
            base.Init(player, firstPerson);
            player.inputManager.mouseLook.Init(player.transform);
        }
        protected override void RotateView()
        {
            player.inputManager.mouseLook.LookRotation(CameraManager.CurrentCamera.transform, 1f);
        }

        public override void SetRotation(Quaternion characterRotation)
        {
            player.transform.rotation = characterRotation;
        }
    }
}
