/*
 * Drives the hand animation of a held item as a state machine: UnSheath and Sheath or ForceSheath
 * move between Sheathed and Unsheathed through IsUnsheathing and IsSheathing, and the sheathvisual
 * and unsheathvisual animation events, routed through OnEvent, finish each transition. Entering or
 * leaving a transition turns the hand controller on or off through the base class, and
 * UpdateValues writes the current state into the controller's animator parameters after each
 * change. The controller is picked per avatar form from the controllers list, and a form change
 * while enabled swaps it in place. Subclasses extend the input, attack and busy logic.
 */
using System;
using System.Collections.Generic;
using Animancer;
using Garrato.Avatar;
using UnityEngine;
using HandItem = Garrato.Item.HandItem;

namespace Garrato.Animation
{
    [CreateAssetMenu(menuName = "Garrato/Animation/HandHandlers/Base Item")]
    public class ItemHandStateHandler : HandStateHandler
    {
        public State state { get; protected set; }
        /// <summary>
        /// Fade duration passed to the base class for animated unsheathing and sheathing; the
        /// instant paths use zero.
        /// </summary>
        public float handChangeSpeed = 0.5f;
        public List<ControllerSelection> controllers;
        public bool sheathingDoesEquipmentShuffle = true;
        public bool unSheathingDoesEquipmentShuffle = true;
        
        [Header("Camera")]
        public bool hardAttackMovesCamera;
        public bool aimMovesCamera;
        public bool unsheathMovesCamera;
        /// <summary>
        /// The camera aims in any state but Sheathed if unsheathMovesCamera is set, or only in
        /// Aiming or HardAttacking when those flags are set.
        /// </summary>
        public bool EnableAimCamera
        {
            get
            {
                return (unsheathMovesCamera && state != State.Sheathed) ||
                       (aimMovesCamera && state == State.Aiming) ||
                       (hardAttackMovesCamera && state == State.HardAttacking);
            }
        }
        
        [Header("Quick Use")]
        public AnimationClipSelection quickUseAnimation;
        public float quickUseFade;
        public float quickUseTriggerDelay;
        
        protected bool instantAim;
        protected HandItem item;
        /// <summary>
        /// Callbacks queued by ForceSheath; they run once and are cleared when the next sheath
        /// completes.
        /// </summary>
        protected Action onNextSheathComplete;
        
        /// <summary>
        /// Form seen at the last enable or disable, used to ignore form-change events that did not
        /// actually change the form.
        /// </summary>
        private CharacterAvatarForm form;
        
        public Action OnUnsheathEvent;
        public Action OnSheathCompletedEvent;
        public Action OnUnSheathCompletedEvent;
        
        [Serializable]
        public struct ControllerSelection
        {
            public RuntimeAnimatorController controller;
            public CharacterAvatarForm form;
            public int footstepLayer;
            
            public bool enableAimAngle;
            public float lowAimAngle;
            public float highAimAngle;
        }
        
        public enum State
        {
            Sheathed,
            IsUnsheathing,
            IsSheathing,
            Unsheathed,
            Aiming,
            QuickAttacking,
            HardAttacking,
        }
        
        public void SetItem(HandItem item)
        {
            this.item = item;
        }
        public override void DrawDebug()
        {
            base.DrawDebug();
            ImGuiNET.ImGui.Text($"State: {state.ToString()}");
        }
        
        /// <summary>
        /// Returns -1 while sheathed; otherwise returns the layer of the matching form's selection,
        /// or 0 if no form matches.
        /// </summary>
        public override int FootstepLayer => state == State.Sheathed ? -1 : GetControllerSelection().footstepLayer;

        /// <summary>
        /// Returns the first entry whose form matches the avatar's current form, or a default
        /// struct with aim angle disabled and all values zero when none does.
        /// </summary>
        private ControllerSelection GetControllerSelection()
        {
            foreach (var controller in controllers)
            {
                if (controller.form == character.avatar.Form)
                {
                    return controller;
                }
            }

            return new ControllerSelection();
        }

        protected override RuntimeAnimatorController GetAnimatorController()
        {
            foreach (var controller in controllers)
            {
                if (controller.form == character.avatar.Form)
                {
                    return controller.controller;
                }
            }

            // No controller for the current form; OnAvatarFormChange logs an error in this case.
            return null;
        }

        protected override void EnableController(float fadeDuration)
        {
            base.EnableController(fadeDuration);
            form = character.avatar.Form;
            // Subscribes while the controller is enabled; DisableController removes the handler.
            character.avatar.OnFormChange += OnAvatarFormChange;
        }

        protected override void DisableController(float fadeDuration)
        {
            base.DisableController(fadeDuration);
            form = character.avatar.Form;
            character.avatar.OnFormChange -= OnAvatarFormChange;
        }

        private void OnAvatarFormChange()
        {
            if (form == character.avatar.Form) return;
            form = character.avatar.Form;
            if (GetAnimatorController() == null)
            {
                Debug.LogError("Cannot find controller for form" + form.name, character.gameObject);
                return;
            }

            // Swaps the controller in slot 0 without going through enable or disable, then writes
            // the sheath bools again into the new controller.
            character.avatar.characterAnimator.SetHandStateController(GetAnimatorController(), 0);
            UpdateValues();
        }
        
        public virtual bool AllowSprint()
        {
            return state != State.Aiming;
        }

        public virtual void OnUnSheathComplete()
        {
            // The guard stops this from running twice, whether it is reached from the animation
            // event or from InstantUnsheath.
            if (state != State.IsUnsheathing) return;
            state = State.Unsheathed;
            UpdateValues();
            if (unSheathingDoesEquipmentShuffle) character.PlayEquipmentShuffle();
            character.OnUnSheath(item);
            OnUnSheathCompletedEvent?.Invoke();
            if (item != null && item.inventory != null)
            {
                item.inventory.OwnerChar.PlaySound(item.itemData.unsheathSounds.Get(), 1f, true, MixerGroup.sfx);
            }
            item.UpdateAttachedObject();
            
        }

        public override void OnAvatarChange()
        {
            // An avatar change finishes any half-done transition at its end state, then applies
            // the controller again with no fade to match.
            if(state == State.IsSheathing) state = State.Sheathed;
            if(state == State.IsUnsheathing) state = State.Unsheathed;
            
            if (state == State.Sheathed) DisableController(0);
            else EnableController(0);
            
            UpdateValues();
            item.UpdateAttachedObject();
        }

        public override void Update()
        {
            if (ControllerState == null || !ControllerState.IsValid || state == State.Sheathed ||
                character == null || character.Dead) return;

            // Maps the vertical angle between aim direction and character forward onto 0..1 across
            // the low-to-high span. With low -60 and high 60 the span is 120, so 0° gives 0.5, 60°
            // gives 1 and -60° gives 0. A high angle of zero turns the mapping off.
            if (GetControllerSelection().enableAimAngle && GetControllerSelection().highAimAngle != 0)
            {
                float angle = Vector3.SignedAngle(character.GetAimDirection(), character.transform.forward, character.transform.right);
                float aimAngleSpan = Mathf.Abs(GetControllerSelection().highAimAngle) + Mathf.Abs(GetControllerSelection().lowAimAngle);
                float value = (angle + Mathf.Abs(GetControllerSelection().lowAimAngle))/aimAngleSpan;
                
                ControllerState.Playable.SetFloat("hand_vertical_aim", value);
            }
            
            
        }

        public virtual void OnSheathComplete()
        {
            if (state != State.IsSheathing) return;
            state = State.Sheathed;
            character.OnSheath(item);
            OnSheathCompletedEvent?.Invoke();
            if (sheathingDoesEquipmentShuffle) character.PlayEquipmentShuffle();
            item.inventory.OwnerChar.PlaySound(item.itemData.sheathSounds.Get(), 1f, true, MixerGroup.sfx);
            // Callbacks run after the state is already Sheathed, so a callback that calls UnSheath
            // can start a new transition.
            if (onNextSheathComplete != null)
            {
                onNextSheathComplete();
                onNextSheathComplete = null;
            }

            item.UpdateAttachedObject();
        }

        public override bool PrimaryDown()
        {
            // Pressing primary while sheathed only starts unsheathing and returns false, so
            // subclasses skip their attack handling; true lets them go ahead.
            if (state == State.Sheathed)
            {
                UnSheath();
                return false;
            }
            return true;
        }

        public override void Enable()
        {
            isEnabled = true;
            // Enabling always starts in the sheathed state with the controller off.
            state = State.Sheathed;
            DisableController(0);
            UpdateValues();
        }

        public virtual bool Sheath()
        {
            // Sheathing is refused while already sheathed or in either transition; from
            // Unsheathed, Aiming or an attack state it starts.
            if (state == State.IsSheathing || state == State.Sheathed || state == State.IsUnsheathing) return false;
            state = State.IsSheathing;
            item.Sheath();
            UpdateValues();
            return true;

        }

        public virtual void ForceSheath(Action onComplete = null)
        {
            // Unlike Sheath this never refuses; an item that is already sheathed runs the callback
            // at once.
            if (state == State.Sheathed)
            {
                if (onComplete != null) onComplete();
                return;
            }

            if (state == State.IsSheathing)
            {
                onNextSheathComplete += onComplete; //set onComplete delegate to run when current sheathing animation ends
                return;
            }

            if (state == State.IsUnsheathing)
            {
                DisableController(0); //finish unsheathing instantly
            }
            
            // The callback is combined with any already queued, so each caller's callback runs
            // when sheathing ends.
            onNextSheathComplete += onComplete; //set onComplete delegate to run when the sheathing animation ends
            state = State.IsSheathing;
            UpdateValues();
            item.Sheath();
        }

        public virtual bool InstantUnsheath(bool aim)
        {
            if (state != State.Sheathed) return false;
            state = State.IsUnsheathing;
            EnableController(0);
            item.Unsheath();
            OnUnsheathEvent?.Invoke();
            // The state was just set to IsUnsheathing, so this call passes its guard and completes
            // the unsheath at once, leaving the state Unsheathed before aim is applied.
            AnimUnSheathComplete(null); //manually fire event. Uses null animEvent which is perfectly fine to pass to the event
            if (aim) state = State.Aiming;
            return true;
        }

        public virtual bool UnSheath()
        {
            if (state != State.Sheathed) return false;
            state = State.IsUnsheathing;
            EnableController(handChangeSpeed);
            item.Unsheath(); //must be after set controller, so that vfx don't unsheath directly instead of delayed with with controller
            OnUnsheathEvent?.Invoke();
            return true;
        }

        public override bool IsBusy()
        {
            return state == State.IsUnsheathing || state == State.IsSheathing;
        }
        
        public override void UpdateValues()
        {
            // There is nothing to set without an animator; for a dead character the controller is
            // turned off instead.
            if(Animator == null) return;

            if (character.Dead)
            {
                DisableController(0);
                return;
            }

            if (ControllerState == null || !ControllerState.IsValid) return;
            
            ControllerState.Playable.SetBool("hand_unsheathing", state == State.IsUnsheathing);
            ControllerState.Playable.SetBool("hand_sheathing", state == State.IsSheathing);
        }

        public virtual void AnimSheathComplete(AnimationEvent animEvent)
        {
            if (state != State.IsSheathing) return;
            // The controller fades out before OnSheathComplete, so its listeners and callbacks see
            // both the disabled controller and the Sheathed state.
            DisableController(handChangeSpeed);
            OnSheathComplete();
            UpdateValues();
        }

        public virtual void AnimUnSheathComplete(AnimationEvent animEvent)
        {
            if (state != State.IsUnsheathing) return;
            OnUnSheathComplete();
        }

        public override void OnEvent(SmartAnimationEvent smartEvent)
        {
            // The IDs come from SmartAnimationEvent; the completion methods ignore events that
            // arrive in the wrong state.
            if (smartEvent.eventID == "sheathvisual") AnimSheathComplete(smartEvent.animEvent);
            if (smartEvent.eventID == "unsheathvisual") AnimUnSheathComplete(smartEvent.animEvent);
        }
    }
}
