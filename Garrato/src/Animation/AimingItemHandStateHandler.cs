/*
 * Drives an aimed hand item through a small state machine. A primary press moves it from
 * Unsheathed to Aiming. Releasing the button, or an optional timed auto-release, ends the aim, and
 * a successful end moves it to HardAttacking and fires the animator's attack trigger. Animation
 * events routed through OnEvent set the aim-ready flags, notify the item, and return the state to
 * Unsheathed once the attack completes. Most transitions end with UpdateValues, which mirrors the
 * state into animator parameters and the avatar's aim mode, and stunning cancels aiming or
 * attacking through a handler that Enable subscribes and Disable removes.
 */
using System;
using System.Collections;
using Animancer;
using Garrato.Utility;
using UnityEngine;

namespace Garrato.Animation
{
    [CreateAssetMenu(menuName = "Garrato/Animation/HandHandlers/Aiming Item Handler")]
    public class AimingItemHandStateHandler : ItemHandStateHandler
    {
        public bool enableAiming = true;
        public bool aimingDoesEquipmentShuffle = true;
        public bool enableAutoAimUp = true;
        public float aimAngleSpeed = 10.0f;
        public bool enableItemSpeedMultiplier = true;
        public bool attackingDoesEquipmentShuffle = true;

        [Header("Animation Speeds")]
        public float bowAnimAimDelay = 1.0f;
        public float bowAnimAimSpeed = 1.0f;
        /// <summary>
        /// Set to Time.time when an aim begins. In this class it is read only by DrawDebug, which
        /// shows the seconds since that start.
        /// </summary>
        [NonSerialized] public float aimTimeStart = -1.0f;
        public float aimTimeMin;
        public float aimTimeMax;
        public bool reSheathOnAttack = false;

        /// <summary>
        /// Cleared in Enable. While true, PrimaryDown refuses to start an aim.
        /// </summary>
        [NonSerialized] public bool willAutoAttack;
        [NonSerialized] public bool isPrimaryDown;
        [NonSerialized] public bool isSecondaryDown;
        private Coroutine autoAimUpCoroutine;
        private Coroutine attackTimerCoroutine;

        public Action OnAimStartEvent;
        public Action<bool> OnAimStopEvent;
        public Action OnAttackStartEvent;
        public Action OnAttackStopEvent;
        public Action OnUnsheathEvent;
        public Action OnAttackCompleteEvent;
        public Action OnAttackTriggerEvent;

        private bool attackOverrideEnabled = false;
        /// <summary>
        /// One-shot guards that AimStart resets, so each aim delivers at most one attack trigger
        /// and one attack complete even if the animation reports them more than once.
        /// </summary>
        private bool attackTriggerEventTriggered = false;
        private bool attackCompleteEventTriggered = false;
        private bool aimCompleteEventTriggered = false;
        /// <summary>
        /// Set by the "aimready" animation event. PrimaryUp passes it to AimEnd, so releasing
        /// before the animation reports ready ends the aim without attacking.
        /// </summary>
        private bool aimReady = false;
        /// <summary>
        /// Set by "aimfinishready" only while the button is held. While it is true, PrimaryDown
        /// refuses input. AnimAimReady uses it to force a successful finish.
        /// </summary>
        private bool aimFinishReady = false;
        /// <summary>
        /// One-shot request consumed by UpdateValues, so hand_aiming_trigger fires once per aim
        /// start rather than on every refresh.
        /// </summary>
        private bool triggerAim = false;

        protected IAimingItem AimingItem => item as IAimingItem;
        /// <summary>
        /// Returns 1 when the multiplier is disabled. Otherwise the character's stats convert the
        /// item's animation speed multiplier into an attack speed. UpdateValues warns if the result
        /// is zero or negative.
        /// </summary>
        protected float SpeedMultipler
        {
            get
            {
                if (!enableItemSpeedMultiplier) return 1.0f;
                return character.Stats.GetAttackSpeed(item.itemData.animationSpeedMultiplier.Get());
            }
        }

        /// <summary>
        /// While enabled, AnimAttackTrigger may fire even when the state is not HardAttacking.
        /// Turning it on also tells listeners the aim stopped with success.
        /// </summary>
        public void SetAttackOverrideEnabled(bool enabled)
        {
            attackOverrideEnabled = enabled;
            
            if(enabled)
            {
                OnAimStopEvent?.Invoke(true);
            }
        }

        public override void DrawDebug()
        {
            base.DrawDebug();
            ImGuiNET.ImGui.Text("willAutoAttack: " + willAutoAttack);
            ImGuiNET.ImGui.Text("Since AimTimeStart: " + (Time.time - aimTimeStart));
            ImGuiNET.ImGui.Text("isPrimaryDown: " + isPrimaryDown);
            ImGuiNET.ImGui.Text("isSecondaryDown: " + isSecondaryDown);
        }

        /// <summary>
        /// Resetting the guards here is what re-arms the attack trigger and attack complete
        /// handling for the next attack.
        /// </summary>
        public virtual void AimStart()
        {
            if (aimingDoesEquipmentShuffle)
            {
                character.PlayEquipmentShuffle();
            }

            character.OnAimStart();
            AimingItem.AimStart();
            OnAimStartEvent?.Invoke();
            attackTriggerEventTriggered = false;
            attackCompleteEventTriggered = false;
            aimCompleteEventTriggered = false;
            aimFinishReady = false;
        }

        /// <summary>
        /// On success, listeners hear attack start before the item is told the aim ended. The state
        /// then becomes HardAttacking and the animator trigger is set. On failure, the state
        /// returns to Unsheathed with an optional shuffle. OnAimStopEvent fires last in both cases.
        /// </summary>
        public virtual void AimEnd(bool attackSuccess)
        {
            aimFinishReady = false;
            if (attackSuccess)
            {
                OnAttackStartEvent?.Invoke();
            }
            

            character.OnAimStop();
            AimingItem.AimEnd(attackSuccess);
            
            if(attackSuccess)
            {
                state = State.HardAttacking;
                ControllerState.Playable.SetTrigger("hand_attack_trigger");
            }
            else
            {
                state = State.Unsheathed;
                if (attackingDoesEquipmentShuffle)
                {
                    character.PlayEquipmentShuffle(1f);
                }
            }

            OnAimStopEvent?.Invoke(attackSuccess);
        }

        /// <summary>
        /// Releases the aim automatically after the scaled maximum aim time. For example,
        /// aimTimeMax 2 with AimSpeedMultiplier 0.5 waits 4 seconds before calling PrimaryUp.
        /// </summary>
        private IEnumerator AutoAimUp()
        {
            yield return new WaitForSeconds(aimTimeMax / AimingItem.AimSpeedMultiplier);
            PrimaryUp();
            UpdateValues();
        }

        /// <summary>
        /// The checks run in order, and true is returned only when an aim actually starts. A press
        /// while sheathed only begins unsheathing and returns false, so drawing takes one press and
        /// aiming another.
        /// </summary>
        public override bool PrimaryDown()
        {
            if (aimFinishReady)
            {
                return false;
            }
            if(character.IsStunned)
            {
                return false;
            }

            if(state == State.Sheathed)
            {
                UnSheath();
                return false;
            }
            if(!AimingItem.AllowAim())
            {
                return false;
            }
            if(state != State.Unsheathed)
            {
                return false;
            }
            if(willAutoAttack)
            {
                return false;
            }
            if (!enableAiming)
            {
                return false;
            }

            if (enableAutoAimUp)
            {
                // The coroutine is started before the state change. PrimaryUp and StopCoroutines
                // stop it, so a manual release cancels the timed one.
                autoAimUpCoroutine = CoroutineManager.RunExternalCoroutine(AutoAimUp());
            }

            state = State.Aiming;
            aimTimeStart = Time.time;
            aimFinishReady = false;
            triggerAim = true;
            aimReady = false;
            AimStart();
            isPrimaryDown = true;
            UpdateValues();
            return true;
        }

        /// <summary>
        /// Ends the aim only if it was started by a held press and is still in Aiming. The attack
        /// happens only if the aimready event has already arrived, otherwise the item returns to
        /// Unsheathed.
        /// </summary>
        public override bool PrimaryUp()
        {
            if (!isPrimaryDown)
            {
                return false;
            }
            if(state != State.Aiming)
            {
                return false;
            }
            if(character.IsStunned)
            {
                return false;
            }
            if (!enableAiming)
            {
                return false;
            }

            CoroutineManager.StopACoroutine(autoAimUpCoroutine);

            isPrimaryDown = false;

            AimEnd(aimReady);

            UpdateValues();
            return true;
        }

        /// <summary>
        /// Forces a successful aim end, but only while still aiming and not stunned. The flag is
        /// cleared first, so a repeat call does nothing.
        /// </summary>
        private void TriggerAimFinish()
        {
            aimFinishReady = false;
            if (state != State.Aiming)
            {
                return;
            }
            if (character.IsStunned)
            {
                return;
            }

            AimEnd(true);
        }

        public override void Enable()
        {
            willAutoAttack = false;
            isPrimaryDown = false;
            // Removing the handler before adding it keeps repeated Enable calls from subscribing
            // twice.
            character.OnStunStateChange -= OnStunStateChange;
            character.OnStunStateChange += OnStunStateChange;
            base.Enable();
        }

        public override void Disable()
        {
            base.Disable();
            StopCoroutines();
            character.OnStunStateChange -= OnStunStateChange;
        }

        /// <summary>
        /// Only a fully unsheathed, idle hand can sheath. Aiming, attacking or transitional states
        /// return false. Held-button flags and coroutines are cleared before the item is told to
        /// sheath.
        /// </summary>
        public override bool Sheath()
        {
            if(state != State.Unsheathed)
            {
                return false;
            }
            
            isPrimaryDown = false;
            isSecondaryDown = false;
            StopCoroutines();
            aimFinishReady = false;

            state = State.IsSheathing;
            UpdateValues();
            item.Sheath();

            return true;
        }

        public override bool AllowSprint()
        {
            return state != State.Aiming && state != State.HardAttacking && state != State.QuickAttacking;
        }

        /// <summary>
        /// With aim true, this fires the aim callbacks and marks the button held as if pressed. It
        /// does not start the auto-release coroutine or set triggerAim.
        /// </summary>
        public override bool InstantUnsheath(bool aim)
        {
            if(base.InstantUnsheath(aim))
            {
                aimFinishReady = false;
                OnUnsheathEvent?.Invoke();

                if(aim)
                {
                    aimTimeStart = Time.time;
                    AimStart();
                    isPrimaryDown = true;
                }

                UpdateValues();
                return true;
            }

            return false;
        }

        public override bool UnSheath()
        {
            if(base.UnSheath())
            {
                aimFinishReady = false;
                OnUnsheathEvent?.Invoke();
                return true;
            }
            return false;
        }

        /// <summary>
        /// If already sheathed, the callback runs at once. If sheathing is in progress, the
        /// callback is queued for completion. Otherwise any action is interrupted and sheathing
        /// begins, cutting the hand controller immediately if it was mid-unsheath.
        /// </summary>
        public override void ForceSheath(Action onComplete = null)
        {
            if(state == State.Sheathed)
            {
                if(onComplete != null)
                {
                    onComplete();
                }
                return;
            }
            if(state == State.IsSheathing)
            {
                onNextSheathComplete += onComplete;
                return;
            }

            if(state == State.IsUnsheathing)
            {
                DisableController(0f);
            }

            StopCoroutines();

            isPrimaryDown = false;
            isSecondaryDown = false;
            state = State.IsSheathing;
            onNextSheathComplete += onComplete;
            UpdateValues();
            item.Sheath();
        }

        /// <summary>
        /// Does nothing without a valid hand controller. When sheathed, it clears the animator
        /// bools and turns aim mode off. Otherwise aim mode stays on through both aiming and
        /// attacking.
        /// </summary>
        public override void UpdateValues()
        {
            base.UpdateValues();

            if(ControllerState == null || !ControllerState.IsValid)
            {
                return;
            }

            if(state == State.Sheathed && state != State.IsUnsheathing)
            {
                ControllerState.Playable.SetBool("hand_aiming", false);
                ControllerState.Playable.SetBool("hand_attacking", false);
                ControllerState.Playable.SetBool("hand_blocking", false);
                character.avatar.UpdateAimMode(false, aimAngleSpeed);
                return;
            }

            if(triggerAim)
            {
                ControllerState.Playable.SetTrigger("hand_aiming_trigger");
                triggerAim = false;
            }
            ControllerState.Playable.SetBool("hand_aiming", state == State.Aiming);
            ControllerState.Playable.SetBool("hand_attacking", state == State.HardAttacking);
            ControllerState.Playable.SetFloat("hand_attack_speed_multiplier", SpeedMultipler);
            ControllerState.Playable.SetFloat("hand_aim_speed_multiplier", AimingItem.AimSpeedMultiplier);
            character.avatar.UpdateAimMode(state == State.Aiming || state == State.HardAttacking, aimAngleSpeed);
            
            if(SpeedMultipler <= 0)
            {
                Debug.LogWarning("SpeedMultiplier for attack speed is " + SpeedMultipler  + ", which will break animation. Item: " + item.GetFullItemName());
            }
        }

        /// <summary>
        /// Only the stun onset cancels, and recovery from stun does nothing.
        /// </summary>
        protected virtual void OnStunStateChange(bool stunned)
        {
            if (stunned)
            {
                CancelAttack();
            }
        }

        /// <summary>
        /// Aiming ends as a failed aim, and an in-progress attack is completed immediately. Both
        /// cases leave the state Unsheathed.
        /// </summary>
        public void CancelAttack()
        {
            if (state == State.Aiming)
            {
                AimEnd(false);
                state = State.Unsheathed;
            }
            if (state == State.HardAttacking)
            {
                OnAttackComplete();
                state = State.Unsheathed;
            }
            UpdateValues();
        }

        /// <summary>
        /// When reSheathOnAttack is set and the item is still equipped, the state is set to
        /// IsUnsheathing before calling UnSheath, so that call starts from that state rather than
        /// Unsheathed.
        /// </summary>
        public virtual void OnAttackComplete()
        {
            OnAttackCompleteEvent?.Invoke();
            OnAttackStopEvent?.Invoke();

            if (reSheathOnAttack && item.equipped)
            {
                state = State.IsUnsheathing;
                UnSheath();
            }
            else
            {
                state = State.Unsheathed;
                UpdateValues();
            }
            UpdateValues();
        }

        /// <summary>
        /// Guarded so a repeated attack complete event within one attack is ignored.
        /// </summary>
        public virtual void AnimAttackComplete(AnimationEvent animEvent)
        {
            if(attackCompleteEventTriggered)
            {
                return;
            }
            attackCompleteEventTriggered = true;
            OnAttackComplete();
        }

        /// <summary>
        /// The trigger reaches the item once per attack, only during HardAttacking or while the
        /// override is on, and never while stunned.
        /// </summary>
        public virtual void AnimAttackTrigger(AnimationEvent animEvent)
        {
            if (attackTriggerEventTriggered)
            {
                return;
            }
            if (state != State.HardAttacking && !attackOverrideEnabled)
            {
                return;
            }
            if (character.IsStunned)
            {
                return;
            }
            AimingItem.AttackTrigger();
            OnAttackTriggerEvent?.Invoke();
            attackTriggerEventTriggered = true;
            UpdateValues();
        }

        /// <summary>
        /// If the finish point was already reached and the button is no longer held, a late
        /// aimready completes the attack right away.
        /// </summary>
        public virtual void AnimAimReady(AnimationEvent animEvent)
        {
            aimReady = true;
            if (aimFinishReady && !isPrimaryDown)
            {
                TriggerAimFinish();
            }
        }

        /// <summary>
        /// Recorded only while the button is held. A release before this event leaves the flag
        /// false.
        /// </summary>
        public virtual void AnimFinishReady(AnimationEvent animEvent)
        {
            if (isPrimaryDown)
            {
                aimFinishReady = true;
            }
        }

        /// <summary>
        /// Maps smart animation event IDs onto the animation handlers after the base class has seen
        /// the event. IDs that match nothing are ignored here.
        /// </summary>
        public override void OnEvent(SmartAnimationEvent smartEvent)
        {
            base.OnEvent(smartEvent);
            if (smartEvent.eventID == "attackcomplete")
            {
                AnimAttackComplete(smartEvent.animEvent);
            }

            if (smartEvent.eventID == "attacktrigger")
            {
                AnimAttackTrigger(smartEvent.animEvent);
            }
            if (smartEvent.eventID == "attacktrigger")
            {
                AnimAttackTrigger(smartEvent.animEvent);
            }
            if (smartEvent.eventID == "aimready")
            {
                AnimAimReady(smartEvent.animEvent);
            }
            if (smartEvent.eventID == "aimfinishready")
            {
                AnimFinishReady(smartEvent.animEvent);
            }
        }

        /// <summary>
        /// Reports busy during aiming and attacking in addition to whatever the base considers
        /// busy.
        /// </summary>
        public override bool IsBusy()
        {
            return base.IsBusy() || state == State.Aiming || state == State.HardAttacking;
        }

        /// <summary>
        /// Stopping both coroutines by their stored handles is shared by Sheath, ForceSheath and
        /// Disable.
        /// </summary>
        protected virtual void StopCoroutines()
        {
            CoroutineManager.StopACoroutine(autoAimUpCoroutine);
            CoroutineManager.StopACoroutine(attackTimerCoroutine);
        }
    }
}
