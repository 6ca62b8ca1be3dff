/*
 * Forms the base for per-item hand behaviour, stored as a ScriptableObject and bound to a
 * character through SetCharacter. Binding must happen before any other call, because the
 * controller accessors and the enable and disable paths all go through that character's avatar.
 * Subclasses supply an animator controller and override the input, event and value hooks. The
 * defaults here accept input and otherwise do nothing.
 */
using Animancer;
using UnityEngine;

namespace Garrato.Animation
{
    public class HandStateHandler : ScriptableObject
    {
        protected CharacterBase character;
        protected bool isEnabled = false;

        public virtual int FootstepLayer => -1;

        /// <summary>
        /// Looked up through the avatar on every access, so it follows avatar changes but fails if
        /// no character is set.
        /// </summary>
        public ControllerState ControllerState => character.avatar.characterAnimator.GetHandStateController();
        protected CharacterAvatarAnimator Animator => character.avatar.characterAnimator;
        
        public void SetCharacter(CharacterBase character)
        {
            this.character = character;
        }

        protected virtual RuntimeAnimatorController GetAnimatorController()
        {
            return null;
        }

        public virtual void OnDeath()
        {
            DisableController(0.0f);
        }

        /// <summary>
        /// Installs the subclass controller with the given fade, then pushes the current parameter
        /// values into it right away.
        /// </summary>
        protected virtual void EnableController(float fadeDuration)
        {
            character.avatar.characterAnimator.SetHandStateController(GetAnimatorController(), fadeDuration);
            UpdateValues();
        }

        protected virtual void DisableController(float fadeDuration)
        {
            character.avatar.characterAnimator.DisableHandStateController(fadeDuration);
        }

        public virtual void Update()
        {
        }

        /// <summary>
        /// Both Enable and Disable remove the hand controller with no fade, so a newly enabled
        /// handler shows no hand layer until EnableController is called.
        /// </summary>
        public virtual void Enable()
        {
            isEnabled = true;
            DisableController(0.0f);
        }

        public virtual void Disable()
        {
            isEnabled = false;
            DisableController(0.0f);
        }

        public virtual void OnAvatarChange()
        {
        }

        public virtual bool PrimaryDown()
        {
            return true;
        }

        public virtual bool OnSecondaryDown()
        {
            return true;
        }

        public virtual bool PrimaryUp()
        {
            return true; 
        }

        public virtual bool OnSecondaryUp()
        {
            return true;
        }

        public virtual void UpdateValues()
        {
        }

        public virtual void OnEvent(SmartAnimationEvent smartEvent)
        {
        }

        public virtual bool IsBusy()
        {
            return false;
        }

        public virtual void DrawDebug()
        {
        }
    }

}
