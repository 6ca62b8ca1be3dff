/*
 * Base for spell effects that pick one component of type T along the owner's camera ray. Init
 * builds the targetter through the subclass and subscribes its hold start and stop callbacks. Aim
 * start sets isAiming and starts the update loop, so Update refreshes the target on every tick.
 * Aim stop either casts on the held target or tears down the effects. CanCastSpell also refreshes
 * the targetter once, which lets a quick cast find a target without aiming first.
 */
using UnityEngine;

namespace Garrato
{
    [System.Serializable]
    public abstract class TargetGenericSpellEffect<T> : UpdatingSpellEffect where T: Component
    {
        /// <summary>
        /// Created in Init, so it is null on an effect that has not been initialized.
        /// </summary>
        protected SpellEffectUtilities.GenericTargetter<T> targetter;

        protected abstract float TargetDistance { get; }

        private bool isAiming;

        protected abstract SpellEffectUtilities.GenericTargetter<T> CreateTargetter();
        protected abstract void OnHoldTargetStart(T target);
        protected abstract void OnHoldTargetStop(T target);
        protected abstract void OnCastTarget(T target);
        protected abstract bool AllowTarget(T target);

        /// <summary>
        /// Refreshes the target along the camera ray and reports whether one is held; SpellInstance
        /// calls this before every hand or quick attack.
        /// </summary>
        public override bool CanCastSpell()
        {
            targetter.Update(GetCasterDirection(), TargetDistance, AllowTarget);
            return targetter?.TargetedObject != null;
        }

        public override void Init(SpellInstance instance)
        {
            base.Init(instance);

            targetter = CreateTargetter();
            targetter.OnTargetStart += OnHoldTargetStart;
            targetter.OnTargetStop += OnHoldTargetStop;
        }

        /// <summary>
        /// With too little mana, aiming never starts, isAiming stays false and Update does nothing.
        /// </summary>
        public override void OnHandAimStart()
        {
            if (!spellInstance.HasEnoughMana()) return;
            isAiming = true;
            StartLoopUpdate();
        }

        /// <summary>
        /// A failed or cancelled attack only clears effects and stops the loop; a successful one
        /// casts on whatever target is held.
        /// </summary>
        public override void OnHandAimStop(bool attackSuccess)
        {
            isAiming = false;

            if (!attackSuccess)
            {
                targetter.DestroyTargettingEffects();
                StopLoopUpdate();
                return;
            }

            OnInternalHandAttack();
        }

        public override void OnQuickAttack()
        {
            // Quick casts skip aiming and cast at once on the target found by CanCastSpell.
            StartLoopUpdate();
            OnInternalHandAttack();
        }

        /// <summary>
        /// Casts only when a target is held, but always clears aiming, targetting effects and the
        /// update loop afterwards.
        /// </summary>
        public void OnInternalHandAttack()
        {
            if (targetter.TargetedObject != null)
            {
                OnCastTarget(targetter.TargetedObject);
            }

            isAiming = false;
            targetter.DestroyTargettingEffects();
            StopLoopUpdate();
        }

        protected override void Update()
        {
            if (isAiming)
            {
                targetter.Update(GetCasterDirection(), TargetDistance, AllowTarget);
            }
        }

        /// <summary>
        /// The targetting ray starts at the owner's camera position and follows the camera
        /// direction.
        /// </summary>
        protected override Ray GetCasterDirection()
        {
            return new Ray(Owner.CameraPosition, Owner.CameraDirection);
        }

        public override void Destroy()
        {
            StopLoopUpdate();
        }
    }
}
