/*
 * Runs a timer on an NPC that kills it once the remaining time reaches zero. Remaining time and
 * its maximum live in a CharMaxedStatValue that Init creates, so Init must run before any timer is
 * set. Init also subscribes to the NPC's damage event, which lets hits add time. Each frame, a
 * rate from RPGBalance, chosen by whether the AI is attacking, passes through
 * RemainingTimeDeltaModifier before it is applied. State is saved only while the timer is enabled.
 */
using System;
using UnityEngine;

namespace Garrato
{
    public class CharacterKillTimerController : MonoBehaviour
    {
        [Serializable]
        public class KillTimerControllerState
        {
            public float remainingTime;
            public float totalTime;
        }
        
        private NonPlayerCharacter npc;
        private bool killTimerEnabled = false;

        public Action OnKillTimerEnd;
        public Action OnDamageFlash;

        public EventStack<float> RemainingTimeDeltaModifier { get; private set; } = new EventStack<float>();
        public CharMaxedStatValue StatValue { get; private set; }

        /// <summary>
        /// Returns -1 while the timer is disabled, but the setter still writes through.
        /// </summary>
        public float RemainingTime
        {
            get
            {
                if (killTimerEnabled) return StatValue.Value;
                return -1.0f;
            }
            set
            {
                StatValue.Value = value;
            }
        }

        public float TotalTime
        {
            get
            {
                if (killTimerEnabled) return StatValue.MaximumValue.BaseValue;
                return -1.0f;
            }
            set
            {
                StatValue.MaximumValue.BaseValue = value;
            }
        }

        public void Init(NonPlayerCharacter npc)
        {
            this.npc = npc;
            StatValue = new CharMaxedStatValue(0, 0);
            this.npc.OnDamageEvent += OnDamage;
        }

        public KillTimerControllerState SaveState()
        {
            if(killTimerEnabled == false)
            {
                return null;
            }

            KillTimerControllerState state = new KillTimerControllerState();
            state.remainingTime = RemainingTime;
            state.totalTime = TotalTime;
            return state;
        }
        /// <summary>
        /// Restores through SetKillTimer, so after loading the total equals the saved remaining
        /// time.
        /// </summary>
        public void LoadState(KillTimerControllerState state)
        {
            if(state == null)
            {
                return;
            }

            SetKillTimer(state.remainingTime);
        }

        /// <summary>
        /// Starts or restarts the timer, with total and remaining both set to the given time.
        /// </summary>
        public void SetKillTimer(float remainingTime)
        {
            killTimerEnabled = true;
            TotalTime = remainingTime;
            RemainingTime = remainingTime;
        }

        public void ClearKillTimer()
        {
            killTimerEnabled = false;
        }

        /// <summary>
        /// When the timer is disabled, delta starts it as its full length. Otherwise the total
        /// grows to fit: remaining 10 of 20 plus 15 gives 25 of 25. Reaching zero here does not end
        /// the timer; Update does that on its next frame.
        /// </summary>
        public void ModKillTimer(float delta)
        {
            if (!killTimerEnabled)
            {
                SetKillTimer(delta);
                return;
            }

            float newAmount = RemainingTime + delta;
            if (newAmount > TotalTime)
            {
                TotalTime = newAmount;
            }
            RemainingTime = newAmount;
            if (RemainingTime < 0.0f)
            {
                RemainingTime = 0.0f;
            }
        }

        private void Update()
        {
            if (!killTimerEnabled || npc.Dead)
            {
                return;
            }

            float rate = npc.aiController.isAttacking ? RPGBalance.Instance.killTimerAmountCombat : RPGBalance.Instance.killTimerAmountIdle;

            // Apply remaining time delta mods
            float remainingTimeDelta = RemainingTimeDeltaModifier.RunStack(rate) * Time.deltaTime;

            // The timer ends only when this sum reaches or drops below zero and is clamped to
            // zero, so time runs down only while the modded rate is negative.
            float newRemainingTime = RemainingTime + remainingTimeDelta;
            if (newRemainingTime > TotalTime)
            {
                TotalTime = newRemainingTime;
            }
            RemainingTime = newRemainingTime;
            if(RemainingTime < 0.0f)
            {
                RemainingTime = 0.0f;
            }
            if(RemainingTime == 0.0f)
            {
                OnTimerEnd();
            }
        }

        private void OnTimerEnd()
        {
            OnKillTimerEnd?.Invoke();
            npc.Stats.Kill(new DamageContext());
        }

        private void OnDamage(float damage, DamageContext context)
        {
            if (!killTimerEnabled || npc.Dead)
            {
                return;
            }

            // Positive damage that is not of the effect form adds RPGBalance's per-hit amount; the
            // flash event fires on every damage call while the timer runs.
            if (damage > 0.0f && context.damageForm != DamageForm.effect)
            {
                RemainingTime += RPGBalance.Instance.killTimerAmountHit;
            }
            OnDamageFlash?.Invoke();

            if (RemainingTime <= 0.0f)
            {
                OnTimerEnd();
            }
        }
    }
}
