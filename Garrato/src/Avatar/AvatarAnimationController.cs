/*
 * Holds an AnimancerComponent, which RequireComponent keeps on the same GameObject, next to a base
 * RuntimeAnimatorController set in the inspector.
 */
using Animancer;
using UnityEngine;

namespace Garrato.Avatar
{
    [RequireComponent(typeof(AnimancerComponent))]
    public class AvatarAnimationController : MonoBehaviour
    {
        public AnimancerComponent animancer;
        public RuntimeAnimatorController baseController;

        void Start()
        {
        }

        public void PlayOverridingAnimation(AnimationClip clip)
        {
        }

        public void StopOverrideAnimation(AnimationClip clip)
        {
        }
    }
}
