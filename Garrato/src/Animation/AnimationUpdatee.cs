/*
 * Base for components whose per-frame animation work is run by a shared AnimationUpdator, which is
 * found on a parent, child or the object itself, or added to this object if none exists.
 */
using UnityEngine;

namespace Garrato.Animation
{
    public abstract class AnimationUpdatee : MonoBehaviour
    {
        private AnimationUpdator updater;
        public abstract int GetImportanceValue();
        public abstract void AnimationUpdate();

        protected virtual void OnEnable()
        {
            //find existing updator or create a new one
            updater = GetComponentInParent<AnimationUpdator>();
            if (updater == null) updater = GetComponentInChildren<AnimationUpdator>();
            if (updater == null) updater = gameObject.AddComponent<AnimationUpdator>();
            
            // Importance is read only here, so a changed value takes effect only after the
            // component is disabled and enabled again.
            updater.Register(AnimationUpdate, GetImportanceValue());
        }

        protected virtual void OnDisable()
        {
            updater.Unregister(AnimationUpdate);
        }
    }
}
