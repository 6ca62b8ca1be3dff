/*
 * Initiates the linked avatar in its own Start and writes the built rig's bone transforms into the
 * rest pose kept on the body type's rig base.
 */
using UnityEngine;

namespace Garrato.Avatar
{
    public class AvatarEditor : MonoBehaviour
    {
        public AvatarComponent avatarVisual;

        public bool editColliders;
        public AvatarColliderListAsset colliderList;

        public void UpdateColliders()
        {
            
        }

        public void Start()
        {
            avatarVisual.Initiate();
        }

        public void SaveRestPose()
        {
            // The rest pose is created on first save; later saves write into it, and it belongs to
            // the rig base rather than this avatar.
            if (avatarVisual.bodySkin.bodyType.rigBase.restPose == null)
            {
                avatarVisual.bodySkin.bodyType.rigBase.restPose = new AvatarPose();
            }

            foreach (var bone in avatarVisual.bones)
            {
                avatarVisual.bodySkin.bodyType.rigBase.restPose.SaveBone(bone.gameObject);
            }
        }
    }
}
