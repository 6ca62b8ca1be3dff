/*
 * Drives a hand animation controller through sheathing, drawing, idle (Unsheathed), quick attack,
 * hold (Aiming) and hard attack. A press from idle schedules HoldStart after quickAttackTime. A
 * release before that fires a quick attack. A release during the hold either schedules a hard
 * attack, once aim is ready and hardAttackHoldMinTime has passed, or cancels the hold. Animation
 * events routed through OnEvent advance the attack, toggle damage and mark aim readiness, and each
 * change raises the matching Action for listeners. UpdateValues mirrors the state into animator
 * parameters and the avatar's aim mode after changes. Enable subscribes to stun changes so a stun
 * cancels the attack, and Disable unsubscribes.
 */
using System;
using Animancer;
using Garrato.Utility;
using UnityEngine;

namespace Garrato.Animation
{
    /// <summary>
    /// The editor create menu can make this handler as an asset, so each asset holds its own tuning
    /// values.
    /// </summary>
    [CreateAssetMenu(menuName = "Garrato/Animation/HandHandlers/Attacking Handler")]
    public class AttackingItemHandStateHandler : ItemHandStateHandler
    {
        public bool enableQuickAttack = true;
        /// <summary>
        /// Seconds a press must last before HoldStart runs; a shorter press becomes a quick attack
        /// on release.
        /// </summary>
        public float quickAttackTime = 0.2f;
        public int maxAttackCount = 1;

        /// <summary>
        /// When false, no hold is ever scheduled, so every release from idle is a quick attack, and
        /// presses made during an attack do not chain.
        /// </summary>
        public bool enableHardAttack = true;
        /// <summary>
        /// Measured from holdTimeStart, which is when the hold began, not from the original press.
        /// </summary>
        public float hardAttackHoldMinTime = 0.6f;
        
        /// <summary>
        /// The shuffle plays when a hold starts and again when a hold is cancelled, but not when it
        /// ends in an attack.
        /// </summary>
        public bool aimingDoesEquipmentShuffle = true;
        /// <summary>
        /// When false, both speed multipliers are 1 and the character's stats are not consulted.
        /// </summary>
        public bool enableItemSpeedMultiplier = true;
        /// <summary>
        /// Passed to the avatar's UpdateAimMode on every UpdateValues call.
        /// </summary>
        public float aimAngleSpeed = 10.0f;

        [NonSerialized]
        public float holdTimeStart = -1.0f;

        [NonSerialized]
        public bool willAutoAttack;

        [NonSerialized]
        public bool isPrimaryDown;

        [NonSerialized]
        public bool isSecondaryDown;

        protected bool isHolding = false;
        /// <summary>
        /// Passed to the item and listeners on the next attack trigger, then cleared.
        /// </summary>
        protected bool isHardAttacking = false;
        /// <summary>
        /// Lets AnimAttackTrigger fire outside the attacking states.
        /// </summary>
        protected bool attackOverrideEnabled = false;
        /// <summary>
        /// Set by the "aimready" event and cleared on each press or chained hold; it decides
        /// whether a release during a hold attacks or cancels.
        /// </summary>
        protected bool aimReady = false;
        /// <summary>
        /// Set by "aimfinishready" while the button is held; while set, PrimaryDown refuses new
        /// presses.
        /// </summary>
        protected bool aimFinishReady = false;

        /// <summary>
        /// Set by a press during an attack and cleared by any release, so the button must still be
        /// held when the attack completes for the chain to happen.
        /// </summary>
        protected bool queueingHardAttack = false;
        protected int attackCount = 0;
        /// <summary>
        /// Tracks whether a "damagestart" has been seen without its "damagestop".
        /// </summary>
        protected bool damageEnabled = false;

        /// <summary>
        /// Pending delayed HoldStart, kept so a release or a sheath can stop it.
        /// </summary>
        private Coroutine startHoldCoroutine;
        private Coroutine attackTimerCoroutine;
        /// <summary>
        /// Pending delayed HoldEnd(true), kept so a cancel can stop it.
        /// </summary>
        private Coroutine finishHoldCoroutine;
        /// <summary>
        /// One-shot flag: UpdateValues fires the aiming trigger once, then clears it.
        /// </summary>
        private bool triggerAim = false;

        public Action OnHoldStartEvent;
        /// <summary>
        /// The argument is whether the hold ended in an attack.
        /// </summary>
        public Action<bool> OnHoldStopEvent;
        public Action OnAttackStartEvent;
        public Action OnAttackStopEvent;
        public Action OnDamageStopEvent;
        public Action OnDamageStartEvent;
        public Action OnAttackCompleteEvent;
        /// <summary>
        /// The argument is whether the trigger belongs to a hard attack.
        /// </summary>
        public Action<bool> OnAttackTriggerEvent;

        /// <summary>
        /// Uses an "as" cast, so it yields null when the item does not implement IAttackingItem.
        /// </summary>
        protected IAttackingItem AttackingItem => item as IAttackingItem;
        protected float AttackSpeedMultipler
        {
            get
            {
                if (!enableItemSpeedMultiplier) return 1.0f;
                return character.Stats.GetAttackSpeed(item.itemData.animationSpeedMultiplier.Get());
            }
        }

        /// <summary>
        /// Reads the item's aim multiplier but passes it through the same attack-speed stat as the
        /// attack multiplier.
        /// </summary>
        protected float AimSpeedMultipler
        {
            get
            {
                if (!enableItemSpeedMultiplier) return 1.0f;
                return character.Stats.GetAttackSpeed(item.itemData.animationAimSpeedMultiplier.Get());
            }
        }

        public void SetAttackOverrideEnabled(bool enabled)
        {
            attackOverrideEnabled = enabled;
            // A change of override resets the per-swing count, so triggers can fire again.
            attackCount = 0;

            if(enabled && isHolding)
            {
                OnHoldStopEvent?.Invoke(true);
            }
        }

        public override void DrawDebug()
        {
            base.DrawDebug();
            ImGuiNET.ImGui.Text("willAutoAttack: " + willAutoAttack);
            ImGuiNET.ImGui.Text("Since AimTimeStart: " + (Time.time - holdTimeStart));
            ImGuiNET.ImGui.Text("isPrimaryDown: " + isPrimaryDown);
            ImGuiNET.ImGui.Text("isSecondaryDown: " + isSecondaryDown);
        }

        /// <summary>
        /// Called by the delayed coroutine from PrimaryDown or by OnAttackComplete when a press was
        /// queued. If the item refuses a hard attack, the state stays Unsheathed, so the later
        /// release becomes a quick attack.
        /// </summary>
        public virtual void HoldStart()
        {
            if(!AttackingItem.AllowAttack(true))
            {
                return;
            }

            // Aiming makes PrimaryDown refuse further presses and makes IsBusy report true.
            state = State.Aiming;
            holdTimeStart = Time.time;

            if (aimingDoesEquipmentShuffle)
            {
                character.PlayEquipmentShuffle();
            }

            triggerAim = true;
            aimFinishReady = false;
            character.OnAimStart();
            AttackingItem.AimStart();
            OnHoldStartEvent?.Invoke();
            // Consumes triggerAim, so the aiming trigger reaches the animator now.
            UpdateValues();
        }

        /// <summary>
        /// With true, the handler enters HardAttacking, and UpdateValues raises hand_hardattacking;
        /// no trigger is set here, unlike the quick attack.
        /// </summary>
        public void HoldEnd(bool attackSuccess)
        {
            aimFinishReady = false;
            // Set only when the hold ends in an attack; it is cleared after an attack trigger uses
            // it.
            isHardAttacking = attackSuccess;
            if (aimingDoesEquipmentShuffle && !attackSuccess)
            {
                character.PlayEquipmentShuffle(1f);
            }
            character.OnAimStop();
            AttackingItem.AimEnd(attackSuccess);

            if (!attackSuccess)
            {
                state = State.Unsheathed;
            }
            else
            {
                state = State.HardAttacking;
                OnAttackStartEvent?.Invoke();
            }
            OnHoldStopEvent?.Invoke(attackSuccess);
            UpdateValues();
        }

        public override bool PrimaryDown()
        {
            // A press during an attack queues a hard attack, which OnAttackComplete starts.
            if (state == State.QuickAttacking || state == State.HardAttacking)
            {
                queueingHardAttack = true;
            }
            // A finish from the animation is pending, so a new press waits until it resolves.
            if (aimFinishReady)
            {
                return false;
            }
            if (character.IsStunned)
            {
                return false;
            }
            if (state == State.Aiming)
            {
                return false;
            }
            // The first press on a sheathed item only draws it; attacking needs another press.
            if (state == State.Sheathed)
            {
                UnSheath();
                return false;
            }
            // Drawing, sheathing and attacking states refuse the press here, though a press during
            // an attack has already been queued above.
            if(state != State.Unsheathed)
            {
                return false;
            }
            if(willAutoAttack)
            {
                return false;
            }
            // Passing false asks whether a quick attack is allowed; HoldStart asks again with true
            // for the hard attack.
            if(!AttackingItem.AllowAttack(false))
            {
                return false;
            }

            if (enableHardAttack)
            {
                // A press held past quickAttackTime turns into a hold; a shorter one is a quick
                // attack on release.
                startHoldCoroutine = CoroutineManager.RunDelayingCoroutine(quickAttackTime, HoldStart);
            }

            // Cleared so an "aimready" event from an earlier hold cannot count for this one.
            aimReady = false;
            isPrimaryDown = true;
            UpdateValues();
            return true;
        }

        public override bool PrimaryUp()
        {
            queueingHardAttack = false;
            if (!isPrimaryDown)
            {
                return false;
            }
            if(character.IsStunned)
            {
                return false;
            }

            isPrimaryDown = false;

            // Still Unsheathed means the hold never began, so the release is a quick attack.
            if(state == State.Unsheathed)
            {
                ControllerState.Playable.SetTrigger("hand_attack_trigger");
                state = State.QuickAttacking;
                // The new swing counts its triggers from zero against maxAttackCount.
                attackCount = 0;
                OnAttackStartEvent?.Invoke();
                UpdateValues();
            }

            if(enableHardAttack)
            {
                // Stop the pending hold so a quick attack cannot also begin holding.
                CoroutineManager.StopACoroutine(startHoldCoroutine);
                // After a quick attack the state is QuickAttacking, so this branch only handles a
                // release during a real hold.
                if (state == State.Aiming)
                {
                    if (aimReady)
                    {
                        aimFinishReady = false;
                        // The hard attack waits until the hold has lasted hardAttackHoldMinTime.
                        // Example: hold started at 10.0, min 0.6, release at 10.2, so it fires
                        // after 0.4 s; a negative delay means the minimum is already met.
                        finishHoldCoroutine = CoroutineManager.RunDelayingCoroutine(holdTimeStart + hardAttackHoldMinTime - Time.time, () => { HoldEnd(true); });
                    }
                    else if (!aimFinishReady)
                    {
                        // Released before aim ready: the hold is cancelled without attacking.
                        HoldEnd(false);
                    }
                }
            }
            // If aim is not ready but a finish is pending, the handler stays in Aiming, and
            // AnimAimReady ends the hold through TriggerAimFinish.
            return true;
        }

        /// <summary>
        /// One-shot: cleared before the checks, so a stun or a changed state drops the pending
        /// finish.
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

            HoldEnd(true);
        }

        public override void Enable()
        {
            willAutoAttack = false;
            isPrimaryDown = false;
            queueingHardAttack = false;
            // Removing the handler before adding it keeps a single subscription when Enable runs
            // more than once.
            character.OnStunStateChange -= OnStunStateChange;
            character.OnStunStateChange += OnStunStateChange;
            base.Enable();
        }

        public override void Disable()
        {
            base.Disable();
            // Stopping the pending coroutines keeps a delayed HoldStart or HoldEnd from running
            // after the handler is disabled.
            StopCoroutines();
            character.OnStunStateChange -= OnStunStateChange;
        }

        public override bool Sheath()
        {
            // Only an idle, drawn item can sheath; holding or attacking must end first.
            if (state != State.Unsheathed)
            {
                return false;
            }

            StopCoroutines();
            aimFinishReady = false;

            state = State.IsSheathing;
            UpdateValues();
            item.Sheath();

            return true;
        }

        public override void ForceSheath(Action onComplete = null)
        {
            if (state == State.Sheathed)
            {
                // Already sheathed: the callback runs at once.
                if (onComplete != null)
                {
                    onComplete();
                }
                return;
            }
            if (state == State.IsSheathing)
            {
                // A sheath is already under way, so the callback is queued on it instead of
                // starting another.
                onNextSheathComplete += onComplete;
                return;
            }

            if (state == State.IsUnsheathing)
            {
                // A draw in progress is cut with no fade so the sheath can take over.
                DisableController(0f);
            }

            // Stopping the coroutines keeps a delayed HoldStart from moving the handler back to
            // Aiming mid-sheath.
            StopCoroutines();
            state = State.IsSheathing;
            onNextSheathComplete += onComplete;
            aimFinishReady = false;
            UpdateValues();
            item.Sheath();
        }

        public override void UpdateValues()
        {
            base.UpdateValues();
            // Without a valid hand controller there are no animator parameters to set.
            if (ControllerState == null || !ControllerState.IsValid)
            {
                return;
            }

            // The second test always holds when the first does, so this branch is just the
            // Sheathed case.
            if (state == State.Sheathed && state != State.IsUnsheathing)
            {
                ControllerState.Playable.SetBool("hand_aiming", false);
                ControllerState.Playable.SetBool("hand_attacking", false);
                character.avatar.UpdateAimMode(false, aimAngleSpeed);
                return;
            }

            if (triggerAim)
            {
                ControllerState.Playable.SetTrigger("hand_aiming_trigger");
                triggerAim = false;
            }
            ControllerState.Playable.SetBool("hand_aiming", state == State.Aiming);
            // Quick and hard attacks use separate animator flags.
            ControllerState.Playable.SetBool("hand_attacking", state == State.QuickAttacking);
            ControllerState.Playable.SetBool("hand_hardattacking", state == State.HardAttacking);
            ControllerState.Playable.SetFloat("hand_attack_speed_multiplier", AttackSpeedMultipler);
            ControllerState.Playable.SetFloat("hand_aim_speed_multiplier", AimSpeedMultipler);

            // A zero or negative speed would stall or reverse the clips, so it is logged.
            if (AttackSpeedMultipler <= 0)
            {
                Debug.LogWarning("SpeedMultiplier for attack speed is " + AttackSpeedMultipler + ", which will break animation. Item: " + item.GetFullItemName());
            }

            // The avatar aims during the hold and through both kinds of attack.
            character.avatar.UpdateAimMode(state == State.Aiming || state == State.QuickAttacking || state == State.HardAttacking, aimAngleSpeed);
        }

        protected virtual void OnStunStateChange(bool stunned)
        {
            if(stunned)
            {
                CancelAttack();
            }
        }

        public virtual void CancelAttack()
        {
            if (state == State.Aiming)
            {
                // Stop the delayed HoldEnd(true), or it would fire a hard attack after the cancel.
                CoroutineManager.StopACoroutine(finishHoldCoroutine);
                // HoldEnd(false) already sets Unsheathed, so the attack branch below cannot also
                // run in the same call.
                HoldEnd(false);
                state = State.Unsheathed;
            }
            if (state == State.QuickAttacking || state == State.HardAttacking)
            {
                // Cleared before OnAttackComplete so a cancelled attack does not chain into a new
                // hold.
                queueingHardAttack = false;
                OnAttackComplete();
                state = State.Unsheathed;
            }
            queueingHardAttack = false;
            aimFinishReady = false;
            UpdateValues();
        }

        public virtual void OnAttackComplete()
        {
            OnAttackCompleteEvent?.Invoke();
            OnAttackStopEvent?.Invoke();
            // Set before the chain check, so HoldStart can replace it with Aiming.
            state = State.Unsheathed;
            attackCount = 0;
            // Damage left on by a missing "damagestop" is switched off when the attack ends.
            if(damageEnabled)
            {
                // Damage left on by a missing "damagestop" is switched off when the attack ends.
                OnDamageStopEvent?.Invoke();
                damageEnabled = false;
            }
            aimFinishReady = false;

            // A press queued during the attack chains into a new hold, with the button treated as
            // still held.
            if (queueingHardAttack && enableHardAttack && AttackingItem.AllowAttack(true))
            {
                queueingHardAttack = false;
                HoldStart();
                // Cleared as in PrimaryDown, so the chained hold waits for its own "aimready".
                aimReady = false;
                // Marks the button as held, so the next release goes through PrimaryUp's hold
                // path.
                isPrimaryDown = true;
            }

            UpdateValues();
        }

        public virtual void AnimAttackComplete(AnimationEvent animEvent)
        {
            // There is no once-guard, so every "attackcomplete" event runs the full completion.
            OnAttackComplete();
        }
        public virtual void AnimAttackTrigger(AnimationEvent animEvent)
        {
            // The override lets the trigger fire outside an attack.
            if(state != State.QuickAttacking && state != State.HardAttacking && !attackOverrideEnabled)
            {
                return;
            }
            // maxAttackCount caps how many "attacktrigger" events land in one swing; the count
            // resets on each new quick attack and on completion.
            if(attackCount >= maxAttackCount)
            {
                return;
            }
            if(character.IsStunned)
            {
                return;
            }
            attackCount += 1;
            AttackingItem.AttackTrigger(isHardAttacking);
            OnAttackTriggerEvent?.Invoke(isHardAttacking);
            // Only the first trigger after a hold counts as hard.
            isHardAttacking = false;
            UpdateValues();
        }

        public virtual void AnimDamageStart(AnimationEvent animEvent)
        {
            // Start and stop are paired by the flag, so repeated events do not raise duplicate
            // notifications.
            if(damageEnabled==false)
            {
                OnDamageStartEvent?.Invoke();
                damageEnabled = true;
            }
        }

        public virtual void AnimDamageStop(AnimationEvent animEvent)
        {
            if(damageEnabled==true)
            {
                OnDamageStopEvent?.Invoke();
                damageEnabled = false;
            }
        }

        public virtual void AnimAimReady(AnimationEvent animEvent)
        {
            // If the button was released before aim ready while a finish is pending, the hold ends
            // with an attack now.
            aimReady = true;
            if(aimFinishReady && !isPrimaryDown)
            {
                TriggerAimFinish();
            }
        }

        public virtual void AnimFinishReady(AnimationEvent animEvent)
        {
            // A finish is marked pending only while the button is held; a released button has
            // already ended the hold.
            if(isPrimaryDown)
            {
                aimFinishReady = true;
            }
        }
        
        public override void OnEvent(SmartAnimationEvent smartEvent)
        {
            // The base handler sees each event first, and then each ID is tested on its own.
            base.OnEvent(smartEvent);
            if (smartEvent.eventID == "attackcomplete")
            {
                AnimAttackComplete(smartEvent.animEvent);
            }

            if (smartEvent.eventID == "attacktrigger")
            {
                AnimAttackTrigger(smartEvent.animEvent);
            }
            if (smartEvent.eventID == "damagestart")
            {
                AnimDamageStart(smartEvent.animEvent);
            }
            if (smartEvent.eventID == "damagestop")
            {
                AnimDamageStop(smartEvent.animEvent);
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

        public override bool IsBusy()
        {
            // Holding and both attack kinds count as busy, on top of whatever the base handler
            // reports.
            return base.IsBusy() || state == State.Aiming || state == State.HardAttacking || state == State.QuickAttacking;
        }

        protected virtual void StopCoroutines()
        {
            CoroutineManager.StopACoroutine(finishHoldCoroutine);
            CoroutineManager.StopACoroutine(startHoldCoroutine);
            CoroutineManager.StopACoroutine(attackTimerCoroutine);
        }
    }
}
