/*
 * Every frame, chooses the Animator culling mode for the avatar from camera distance and the
 * NonPlayerCharacter's AI attack flag, and writes it only when it changes. Start begins at
 * CullCompletely.
 */
using UnityEngine;

namespace Garrato.Avatar
{
    public class AvatarAnimatorCuller : MonoBehaviour
    {
        [SerializeField]
        float distanceCullTransforms = 9f;
        CharacterAvatar avatar;
        AnimatorCullingMode lastCullingMode;
        NonPlayerCharacter npcCharacter;

        void Start()
        {
            avatar = GetComponentInChildren<CharacterAvatar>();
            npcCharacter = GetComponentInParent<NonPlayerCharacter>();
            SetCull(AnimatorCullingMode.CullCompletely);
        }

        void Update()
        {
            var newCullingMode = GetCurrentCullingMode();

            if (newCullingMode != lastCullingMode)
            {
                SetCull(newCullingMode);
                lastCullingMode = newCullingMode;
            }
        }

        AnimatorCullingMode GetCurrentCullingMode()
        {
            var distance = Vector3.Distance(CameraManager.CurrentCamera.transform.position, transform.position);
            var isAttacking = npcCharacter.aiController.isAttacking;
            
            // Far (over distanceCullTransforms, default 9) and idle culls fully. Far and
            // attacking, or near and idle, only skips transform updates. Near and attacking always
            // animates. At exactly 9 the avatar counts as near.
            if (distance > distanceCullTransforms)
            {
                if (!isAttacking)
                {
                    return AnimatorCullingMode.CullCompletely;
                }
                else
                {
                    return AnimatorCullingMode.CullUpdateTransforms;
                }
            }
            else
            {
                if (!isAttacking)
                {
                    return AnimatorCullingMode.CullUpdateTransforms;
                }
                else
                {
                    return AnimatorCullingMode.AlwaysAnimate;
                }
            }
        }

        void SetCull(AnimatorCullingMode cullMode)
        {
            // Uses the avatar's own animator when it has one, otherwise the one on its character
            // animator.
            if (avatar.animator != null)
            {
                avatar.animator.cullingMode = cullMode;
                return;
            }

            avatar.characterAnimator.animator.cullingMode = cullMode;
        }
    }
}
