/*
 * Adds blocking, parrying and queued combo attacks to the attacking item hand handler. Holding
 * secondary while unsheathed starts a block, and a blockstart animation event opens the
 * damage-blocking and parry window. BlockTimer then closes the parry after parryWindowTime and the
 * whole block after the scaled block time. Releasing primary during a quick attack queues a combo,
 * which the combo animation event or OnAttackComplete turns into a new attack through StartCombo.
 * Each state change ends in UpdateValues, which writes the combo and blocking flags into the hand
 * controller on top of the base sheath flags.
 */
using System;
using System.Collections;
using Garrato.Utility;
using UnityEngine;

namespace Garrato.Animation
{
    [CreateAssetMenu(menuName = "Garrato/Animation/HandHandlers/Melee Item Handler")]
    public class MeleeHandStateHandler : AttackingItemHandStateHandler
    {
        //blocking/parry
        [Header("Melee")] public bool enableRightMouseBlocking;
        public bool enableBlockTime = true;
        /// <summary>
        /// Seconds, scaled by AttackSpeedMultipler, from pressing secondary until BlockTimer
        /// releases the block; used only when enableBlockTime is set.
        /// </summary>
        public float blockTime = 1;
        public bool doNotBlockIfCannotParry = true;
        public bool blackMakesEquipmentShuffle = true;
        public bool blockStopsSelfAnimation = true;
        /// <summary>
        /// Seconds after the press at which BlockTimer ends the parry; the timer's second wait
        /// subtracts this value so the block still ends at the scaled block time.
        /// </summary>
        public float parryWindowTime;
        
        public bool enableCombo = false;
        /// <summary>
        /// Minimum seconds after a quick attack starts before releasing primary queues a combo.
        /// </summary>
        public float comboStartWindowTime = 0.1f;
        
        private bool isBlocking;     //active blocking on right mouse button
        private bool damageBlocking; //turns true inside time window, when properly blocking an incoming damage
        private Coroutine blockTimerCoroutine;
        private Coroutine forceParryCoroutine;
        private Coroutine endParryCoroutine;

        private bool isParrying;
        private bool triggerBlock;
        
        public Action OnParryStartEvent;
        public Action OnParryEndEvent;

        private bool comboAttacking;
        private bool comboWindowPassed;
        private bool stopComboNextAttack;
        private float quickAttackStartTime;

        /// <summary>
        /// True only between the blockstart event and release or timeout, not for the whole time
        /// secondary is held.
        /// </summary>
        public bool IsBlocking => isBlocking && damageBlocking;

        public void OnBlockSuccess() {
            ControllerState?.Playable.SetTrigger("block_success");
            if (blockTimerCoroutine != null) CoroutineManager.StopACoroutine(blockTimerCoroutine);
            // When blockStopsSelfAnimation is set, the block is released through
            // CoroutineManager.RunFrameCoroutine rather than directly here.
            if (blockStopsSelfAnimation) CoroutineManager.RunFrameCoroutine(() => { OnSecondaryUp(); });
        }

        public void OnAttackBlock()
        {
            ControllerState?.Playable.SetTrigger("attack_block");
            CoroutineManager.RunFrameCoroutine(CancelAttack);
        }
        
        public override bool AllowSprint()
        {
            return state != State.Aiming
                && state != State.HardAttacking
                && state != State.QuickAttacking
                && !damageBlocking;
        }
        public override void CancelAttack()
        {
            base.CancelAttack();
            comboAttacking = false;
            stopComboNextAttack = false;
            damageBlocking = false;
            if (blockTimerCoroutine != null) CoroutineManager.StopACoroutine(blockTimerCoroutine);
        }

        public override bool OnSecondaryUp()
        {
            // Returns false when nothing was held or while stunned, leaving block state unchanged.
            if (!isSecondaryDown) return false;
            if (character.IsStunned) return false;
            
            if (blockTimerCoroutine != null) CoroutineManager.StopACoroutine(blockTimerCoroutine);
            
            // Parry-end listeners are told only when a parry was active.
            if (isBlocking && isParrying)
            {
                OnParryEndEvent?.Invoke();
            }

            isSecondaryDown = false;
            damageBlocking = false;
            isBlocking = false;
            isParrying = false;
            UpdateValues();
            return true;
        }

        public override bool OnSecondaryDown()
        {
            if (character.IsStunned) return false;
            if (!enableRightMouseBlocking) return false;
            
            // The held state is recorded even when not Unsheathed, so OnAttackComplete can start
            // the block once an attack finishes.
            isSecondaryDown = true;
            if (state != State.Unsheathed) return false;
            damageBlocking = false;
            isBlocking = true;
            // One-shot flag that UpdateValues consumes to fire the blocking trigger once.
            triggerBlock = true;
            // Leftover success and attack-block triggers from an earlier block are cleared so they
            // cannot fire on this one.
            ControllerState?.Playable.ResetTrigger("block_success");
            ControllerState?.Playable.ResetTrigger("attack_block");
            
            if (enableBlockTime)
            {
                if (blockTimerCoroutine != null) CoroutineManager.StopACoroutine(blockTimerCoroutine);
                blockTimerCoroutine = CoroutineManager.RunExternalCoroutine(BlockTimer());
            }
            
            if (blackMakesEquipmentShuffle) character.PlayEquipmentShuffle();
            
            isParrying = false;
            UpdateValues();
            return true;
        }

        public override bool PrimaryDown()
        {
            // A true result means the base handled the press past the sheath check, so block and
            // combo state are dropped in favour of the attack.
            var r = base.PrimaryDown();
            if (r)
            {
                comboAttacking = false;
                isParrying = false;
                isBlocking = false;
                damageBlocking = false;
                UpdateValues();
            }

            return r;
        }

        /// <summary>
        /// Restarts the quick-attack cycle: records the start time for the combo window, clears
        /// block state and resets attackCount before firing hand_combo_trigger.
        /// </summary>
        private void StartCombo()
        {
            quickAttackStartTime = Time.time;
            aimReady = false;
            isPrimaryDown = true;
            comboWindowPassed = false;
            isParrying = false;
            isBlocking = false;
            damageBlocking = false;
            attackCount = 0;
            UpdateValues();
            ControllerState.Playable.SetTrigger("hand_combo_trigger");
        }

        public override bool PrimaryUp()
        {
            queueingHardAttack = false;
            if (character.IsStunned) return false;

            if (state == State.QuickAttacking)
            {
                // Example: with comboStartWindowTime 0.1 and an attack started at 5.0, a release
                // at 5.05 queues nothing, but a release at 5.2 queues a combo.
                if (comboStartWindowTime + quickAttackStartTime <= Time.time)
                {
                    Debug.Log("Combo Queued " + Time.time);
                    comboAttacking = true;
                    // Clearing the stop flag lets the next combo event chain another attack; each
                    // chained attack needs its own release.
                    stopComboNextAttack = false;
                    UpdateValues();
                }
                // During a quick attack the release never reaches the base handler.
                return true;
            }
            
            var r = base.PrimaryUp();
            if (r)
            {
                quickAttackStartTime = Time.time;
                comboAttacking = false;
                isParrying = false;
                isBlocking = false;
                damageBlocking = false;
                comboWindowPassed = false;
                UpdateValues();
            }

            return r;
        }

        public override void OnAttackComplete()
        {
            // With a combo queued, the base completion is skipped; if the combo event has already
            // passed, the next attack starts now and is marked as the last in the chain.
            if (comboAttacking)
            {
                Debug.Log("Skip Attack Complete");
                if (comboWindowPassed)
                {
                    stopComboNextAttack = true;
                    StartCombo();
                }
                return;
            }
            
            base.OnAttackComplete();
            Debug.Log("Attack Complete " + Time.time);
            // If secondary is still held and no block is active, the block starts again after the
            // attack, unless the state is HardAttacking.
            if (isSecondaryDown && !isBlocking && state != State.HardAttacking)
            {
                stopComboNextAttack = false;
                OnSecondaryDown();
            };
        }

        public override bool Sheath()
        {
            bool r = base.Sheath();
            if (r)
            {
                isParrying = false;
            }

            // Combo flags are cleared even when sheathing is refused.
            comboAttacking = false;
            stopComboNextAttack = false;

            return r;
        }

        protected override void OnStunStateChange(bool stunned)
        {
            if (stunned)
            {
                // Block state is dropped without telling parry-end listeners, before the base
                // reacts to the stun.
                damageBlocking = false;
                isBlocking = false;
                isParrying = false;
            }
            
            base.OnStunStateChange(stunned);
        }

        IEnumerator BlockTimer()
        {
            // Example: parryWindowTime 0.2, blockTime 1 and a multiplier of 1 end the parry 0.2
            // seconds and the block 1.0 second after the press.
            yield return new WaitForSeconds(parryWindowTime);
            if (isBlocking && isParrying)
            {
                isParrying = false;
                OnParryEndEvent?.Invoke();
            }

            yield return new WaitForSeconds(blockTime * AttackSpeedMultipler - parryWindowTime);

            // The parry is checked again because the blockstart event may arrive after the first
            // wait.
            if (isParrying)
            {
                isParrying = false;
                OnParryEndEvent?.Invoke();
            }
            isSecondaryDown = false;
            damageBlocking = false;
            isBlocking = false;
            UpdateValues();
        }

        public bool ForceParry(float time = 0.5f, Action onComplete = null)
        {
            // No forced parry during attacks or sheath transitions, while sheathed, or while
            // already blocking. True is returned whenever these checks pass, even if
            // OnSecondaryDown declined because the state is not Unsheathed or blocking is
            // disabled.
            if (state == State.QuickAttacking ||
                state == State.HardAttacking ||
                state == State.Sheathed ||
                state == State.IsSheathing ||
                state == State.IsUnsheathing ||
                isBlocking) return false;
            OnSecondaryDown();
            if (forceParryCoroutine != null) CoroutineManager.StopACoroutine(forceParryCoroutine);
            // A second call restarts the timer, so the release happens time seconds after the
            // latest call.
            forceParryCoroutine = CoroutineManager.RunExternalCoroutine(ForceParryTimer(time,onComplete));
            return true;
        }

        IEnumerator ForceParryTimer(float time, Action onComplete)
        {
            yield return new WaitForSeconds(time);
            // onComplete runs even if OnSecondaryUp returned early because nothing was held or the
            // character was stunned.
            OnSecondaryUp();
            onComplete?.Invoke();
        }

        public virtual bool IsParrying() { return isParrying; }
        public override bool IsBusy()
        {
            return base.IsBusy() || isParrying || isBlocking;
        }

        public override void UpdateValues()
        {
            base.UpdateValues();
            if (ControllerState == null || !ControllerState.IsValid) return;
            
            if(enableCombo) ControllerState.Playable.SetBool("hand_combo_attacking", comboAttacking);
            
            // Blocking parameters are written only when not sheathed; a pending block trigger then
            // waits for a later call.
            if(state != State.Sheathed || state == State.IsUnsheathing) {
                if (enableRightMouseBlocking)
                {
                    if (enableRightMouseBlocking) ControllerState.Playable.SetBool("hand_blocking", isBlocking);
                    if (triggerBlock)
                    {
                        ControllerState.Playable.SetTrigger("hand_blocking_trigger");
                        triggerBlock = false;
                    }
                }
            }
        }

        public override void OnEvent(SmartAnimationEvent smartEvent)
        {
            base.OnEvent(smartEvent);
            if (smartEvent.eventID == "blockstart") AnimDamageBlockStart(smartEvent.animEvent);
            if (smartEvent.eventID == "combo") AnimComboContinue(smartEvent.animEvent);
        }

        protected virtual void AnimDamageBlockStart(AnimationEvent animEvent)
        {
            // The window opens only if secondary is still held when the event arrives.
            if (!isSecondaryDown) return;
            damageBlocking = true;
            isParrying = true;
            OnParryStartEvent?.Invoke();
        }

        public virtual void AnimComboContinue(AnimationEvent animEvent)
        {
            // Set even when no combo is queued, so a combo queued after this point starts from
            // OnAttackComplete instead.
            comboWindowPassed = true;
            if (!comboAttacking) return;

            // Outside a quick attack the queued combo is dropped.
            if (state != State.QuickAttacking)
            {
                comboAttacking = false;
                return;
            }

            // When stopComboNextAttack is set, the chained attack has already used this combo
            // press, so the chain ends here.
            if (stopComboNextAttack)
            {
                Debug.Log("Combo Stop");
                stopComboNextAttack = false;
                comboAttacking = false;
                return;
            }
            Debug.Log("Combo Start");

            stopComboNextAttack = true;
            StartCombo();
        }

        /// <summary>
        /// Stops only this class's two timers; base.StopCoroutines is not called.
        /// </summary>
        protected override void StopCoroutines()
        {
            CoroutineManager.StopACoroutine(forceParryCoroutine);
            CoroutineManager.StopACoroutine(blockTimerCoroutine);
        }

        public override void DrawDebug()
        {
            base.DrawDebug();
            ImGuiNET.ImGui.Text($"Is Blocking Internal: {isBlocking}");
            ImGuiNET.ImGui.Text($"Is Damage Blocking: {damageBlocking}");
            ImGuiNET.ImGui.Text($"Is Parrying: {isParrying}");
            ImGuiNET.ImGui.Text($"Combo Attacking: {comboAttacking}");
            ImGuiNET.ImGui.Text($"Stop Combo Next Attack: {stopComboNextAttack}");
            ImGuiNET.ImGui.Text($"Combo Window Passed: {comboWindowPassed}");
        }
    }
}
