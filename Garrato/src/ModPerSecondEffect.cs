/*
 * Drains or restores one capped stat of a character (health, mana, stamina or breath) over a
 * status effect's lifetime. GetTotalDelta works out the per-second amount: a flat base plus a
 * share of the stat's maximum, clamped by a cap, and optionally run through damage calculation.
 * Update applies that amount every frame or once a second, OnInventoryHover previews it for the
 * player, and GetAIValue scores it for AI use. CreateState records the room left below the maximum
 * in maxDelta and registers a future-value modifier on the stat, which Remove unregisters.
 */
using UnityEngine;
using UnityEngine.AI;
using Garrato.UI;

namespace Garrato
{
    public class ModPerSecondEffect : Effect
    {
        public enum StatType { Health, Mana, Stamina, Breath }

        /// <summary>
        /// Flat per-second amount for each level; positive values restore the stat and negative
        /// values drain it.
        /// </summary>
        public LeveledFloat baseValue = new LeveledFloat(1f);

        /// <summary>
        /// Fraction of the stat's maximum added to the base, but only when GetTotalDelta is asked
        /// to include stats.
        /// </summary>
        public LeveledFloat percentageValue = new LeveledFloat(1f);

        /// <summary>
        /// Limit on the combined amount: an upper bound when the amount is positive and a lower
        /// bound when it is negative.
        /// </summary>
        public LeveledFloat valueCap = new LeveledFloat(1f);

        /// <summary>
        /// Health damage ticks that would leave health below this value are skipped; any negative
        /// value turns the check off.
        /// </summary>
        public float minValue = -1f;

        public StatType type;

        public float aiValueMultiplier = 1f;

        /// <summary>
        /// Score returned when the target is not a character or the stat is above its threshold.
        /// </summary>
        public float aiValueFailureValue = -1f;

        public DamageType damageType;

        /// <summary>
        /// When set, the effect's remaining lifetime is set to zero once the stat reads 100% after
        /// a tick.
        /// </summary>
        public bool stopOnFill = true;

        [Tooltip("Apply the asset's value instead of multiplying it by Time.deltaTime")]
        public bool applyOnceASecond;

        /// <summary>
        /// Running sum of every applied amount (gains add, losses subtract), checked against
        /// maxDelta to limit gains.
        /// </summary>
        private float deltaSoFar;

        /// <summary>
        /// Gap between the stat's maximum and its current value, measured once in CreateState.
        /// </summary>
        private float maxDelta;

        /// <summary>
        /// Time.time of the last application, used only to gate the once-a-second mode.
        /// </summary>
        private float lastApply;

        /// <summary>
        /// Becomes true after the first damage tick; later ticks build their DamageContext with
        /// disableBounty set.
        /// </summary>
        private bool didFirstDamage;

        /// <summary>
        /// Sends the total change over the lifetime for the hovered stat, or zero to clear the
        /// preview. Stats and damage are off, so only the base counts: base 2 over lifetime 10
        /// previews 20.
        /// </summary>
        public override void OnInventoryHover(bool hovered, float level, float lifetime)
        {
            PlayerCharacter player = PlayerCharacter.instance;

            float modDelta = hovered ? GetTotalDelta(player, level, false, false) * lifetime : 0f;

            MessagingSystem.SendLegacyMessage(new PlayerBarsUI.HoverModifyMaxedStatMessage()
            {
                stat = GetStat(player),
                delta = modDelta,
            });
        }

        /// <summary>
        /// Projects the stat's value at the end of the effect: the rate times the remaining
        /// lifetime, limited to maxDelta. Example: current 50, rate 5, remaining 10 s, maxDelta 30
        /// gives 50 + min(30, 50) = 80.
        /// </summary>
        private float GetFutureValueMod(float current)
        {
            current += Mathf.Min(maxDelta, GetTotalDelta(TargetCharacter, Level, true, true) * statusEffectInstance.GetRemainingLifetime());
            return current;
        }

        public override void CreateState()
        {
            if (TargetCharacter != null)
            {
                CharMaxedStatValue stateStat = GetStat(TargetCharacter);
                // Fixed at creation; later changes to the maximum or the current value do not
                // update it.
                maxDelta = stateStat.MaximumValue.Value - stateStat.Value;
                stateStat.FutureDelta.RegisterMod(GetFutureValueMod);
            }
        }

        /// <summary>
        /// Same preview formula as the hover, scaled by the given duration.
        /// </summary>
        private float TotalDeltaTooltip(float level, float duration)
        {
            return GetTotalDelta(PlayerCharacter.instance, level, false, false) * duration;
        }

        private float MaxDeltaTooltip(float level, float duration)
        {
            return GetTotalDelta(PlayerCharacter.instance, level, false, false) * duration;
        }

        /// <summary>
        /// Any type that is not health, mana or stamina maps to breath.
        /// </summary>
        private CharMaxedStatValue GetStat(CharacterBase character)
        {
            if (type == StatType.Health)
                return character.Stats.health;
            else if (type == StatType.Mana)
                return character.Stats.mana;
            else if (type == StatType.Stamina)
                return character.Stats.stamina;
            else
                return character.Stats.breath;
        }

        /// <summary>
        /// Example: maximum 100, percentage 0.05 and base 1 give 6, which a cap of 4 cuts to 4. A
        /// drain of -6 with a cap of -4 uses Max and also becomes -4.
        /// </summary>
        public float GetTotalDelta(CharacterBase character, float level, bool calculateDamage, bool calculateStats)
        {
            float statMult = calculateStats ? GetStat(character).MaximumValue.Value * percentageValue.GetValue(level) : 0f;
            float value;
            if (statMult + baseValue.GetValue(level) < 0f)
                value = Mathf.Max(statMult + baseValue.GetValue(level), valueCap.GetValue(level));
            else
                value = Mathf.Min(statMult + baseValue.GetValue(level), valueCap.GetValue(level));

            // Only health drains go through the target's damage calculation. The sign is flipped
            // going in and coming out because CalculateDamage takes a positive amount.
            if (calculateDamage && type == StatType.Health)
            {
                if (value < 0f)
                {
                    DamageContext damageContext = new DamageContext(TargetCharacter, ApplierCharacter, DamageForm.effect) { damageType = damageType };
                    value = -TargetCharacter.Stats.CalculateDamage(-value, damageContext);
                }
            }

            return value;
        }

        /// <summary>
        /// The score rises as the stat falls below a fixed fraction for each stat type. Example:
        /// health 30/100 against 0.6 gives (0.6 - 0.3) raised to the balance power, times
        /// aiValueMultiplier; health 70/100 gives aiValueFailureValue.
        /// </summary>
        public override float GetAIValue(float level, StatusEffectData.AIStatusEffectType type, IEffectable target = null)
        {
            CharacterBase character = target as CharacterBase;
            if (character == null)
            {
                return aiValueFailureValue;
            }

            float value = 0f;
            float max = 0f;
            float range = 0f;
            if (this.type == StatType.Health)
            {
                value = character.Stats.health.Value;
                max = character.Stats.health.MaximumValue.Value;
                range = 0.6f;
            }

            if (this.type == StatType.Mana)
            {
                value = character.Stats.mana.Value;
                max = character.Stats.mana.MaximumValue.Value;
                range = 0.3f;
            }

            if (this.type == StatType.Stamina)
            {
                value = character.Stats.stamina.Value;
                max = character.Stats.stamina.MaximumValue.Value;
                range = 0.1f;
            }

            if (this.type == StatType.Breath)
            {
                value = character.Stats.breath.Value;
                max = character.Stats.breath.MaximumValue.Value;
                range = 0.3f;
            }
            return (value / max > range) ? aiValueFailureValue : Mathf.Pow(range - (value / max), RPGBalance.Instance.aiModPerSecondPw) * aiValueMultiplier;
        }

        public override void Update()
        {
            if (TargetCharacter == null || TargetCharacter.Dead)
                return;

            if (applyOnceASecond)
            {
                // lastApply starts at 0, so the first tick waits until Time.time reaches 1; after
                // that, ticks come at least one second apart.
                if (lastApply + 1f > Time.time)
                    return;
            }

            lastApply = Time.time;
            // In per-frame mode the rate is scaled by the frame time, e.g. 6 per second over a
            // 0.02 s frame gives 0.12.
            float statAdd = GetTotalDelta(TargetCharacter, Level, false, true) * (applyOnceASecond ? 1f : Time.deltaTime);
            if (statAdd > 0f)
            {
                // Gains are limited against the room measured at creation so the total stays at
                // most maxDelta.
                if (deltaSoFar + statAdd > maxDelta)
                {
                    // Example: maxDelta 10, deltaSoFar 9.9 and statAdd 0.12 trim the gain to 0.1.
                    statAdd = Mathf.Min(maxDelta, deltaSoFar + statAdd) - deltaSoFar;
                }
            }

            // Health drains applied by NPCs are scaled by a global balance multiplier after the
            // gain limit.
            if (ApplierCharacter is NonPlayerCharacter && type == StatType.Health && statAdd < 0f)
                statAdd *= RPGBalance.Instance.npcSpellDamageMult;

            // Losses lower deltaSoFar, which leaves more room for later gains under maxDelta.
            deltaSoFar += statAdd;
            if (type == StatType.Health)
            {
                if (statAdd < 0f)
                {
                    DamageContext damageContext = new DamageContext(TargetCharacter, ApplierCharacter, DamageForm.effect) { damageType = damageType, disableBounty = didFirstDamage };
                    // A tick that fails the minValue test is dropped entirely, not reduced.
                    // Example: minValue 1, health 1.05, tick -0.1 gives 0.95, so no damage is
                    // done.
                    if (minValue < 0f || TargetCharacter.Stats.health.Value + statAdd >= minValue)
                    {
                        didFirstDamage = true;
                        TargetCharacter.Stats.Damage(-statAdd, damageContext);
                    }
                }
                else
                    TargetCharacter.Stats.AddHealth(statAdd);
            }
            else if (type == StatType.Stamina)
                TargetCharacter.Stats.AddStamina(statAdd);
            else if (type == StatType.Mana)
                TargetCharacter.Stats.AddMana(statAdd);
            else if (type == StatType.Breath)
                TargetCharacter.Stats.AddBreath(statAdd);

            if (stopOnFill)
            {
                float percent = 0f;
                if (type == StatType.Health)
                    percent = TargetCharacter.Stats.health.Percentage;
                else if (type == StatType.Mana)
                    percent = TargetCharacter.Stats.mana.Percentage;
                else if (type == StatType.Stamina)
                    percent = TargetCharacter.Stats.stamina.Percentage;
                if (percent >= 1f)
                {
                    statusEffectInstance.SetRemainingLifetime(0f);
                }
            }

        }

        /// <summary>
        /// Unregisters the same method that CreateState registered; nothing happens when there is
        /// no target.
        /// </summary>
        public override void Remove()
        {
            if (TargetCharacter != null)
            {
                GetStat(TargetCharacter).FutureDelta.UnregisterMod(GetFutureValueMod);
            }
        }
    }
}
