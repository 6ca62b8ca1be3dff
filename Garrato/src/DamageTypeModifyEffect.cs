/*
 * Adds to or multiplies damage of a chosen type for the target character. One field picks whether
 * incoming or outgoing damage is changed. CreateState registers a handler in exactly one of the
 * two damage stacks and Remove unregisters it from the same one, so damageDirection has to stay
 * the same while the effect is active.
 */
using Garrato.AI;
using FlowCanvas.Nodes;
using UnityEngine;

namespace Garrato
{
    public class DamageTypeModifyEffect : Effect
    {
        /// <summary>
        /// Picks which character stat stack receives the handler: damage taken or damage dealt.
        /// </summary>
        public enum ModStatusEffectDamageDirection
        {
            DamageIn,
            DamageOut,
        }

        [SerializeField]
        private LeveledFloat modifyValue = new LeveledFloat(1, 1);

        [SerializeField]
        private DamageType damageType;

        [SerializeField]
        private ModStatusEffectDamageDirection damageDirection;

        /// <summary>
        /// True multiplies the damage by modifyValue; false adds modifyValue to it.
        /// </summary>
        [SerializeField]
        private bool multiply;

        public override void CreateState()
        {
            if (TargetCharacter == null) { return; }

            // Each branch returns, so a character is hooked into at most one stack.
            if (damageDirection == ModStatusEffectDamageDirection.DamageOut)
            {
                TargetCharacter.Stats.ModifyDamageOut.RegisterMod(ModifyDamageOut);
                return;
            }
            if (damageDirection == ModStatusEffectDamageDirection.DamageIn)
            {
                TargetCharacter.Stats.ModifyDamageIn.RegisterMod(ModifyDamageIn);
                return;
            }
        }

        public override float GetAIValue(float level, StatusEffectData.AIStatusEffectType type, IEffectable target = null)
        {
            return 0f;
        }

        public override void Update()
        {

        }

        /// <summary>
        /// Mirrors CreateState's branch choice. If the direction changed in between, the handler
        /// would stay registered in the original stack.
        /// </summary>
        public override void Remove()
        {
            if (TargetCharacter == null) { return; }

            if (damageDirection == ModStatusEffectDamageDirection.DamageOut)
            {
                TargetCharacter.Stats.ModifyDamageOut.UnregisterMod(ModifyDamageOut);
                return;
            }
            if (damageDirection == ModStatusEffectDamageDirection.DamageIn)
            {
                TargetCharacter.Stats.ModifyDamageIn.UnregisterMod(ModifyDamageIn);
                return;
            }
        }

        /// <summary>
        /// Both handlers share the same type filter and math; they differ only in the stack they
        /// are registered in.
        /// </summary>
        private float ModifyDamageOut(float inputValue, DamageContext context)
        {
            if (damageType.MatchesDamageType(context.damageType))
            {
                return GetModifiedValue(inputValue);
            }
            return inputValue;
        }

        private float ModifyDamageIn(float inputValue, DamageContext context)
        {
            if (damageType.MatchesDamageType(context.damageType))
            {
                return GetModifiedValue(inputValue);
            }
            return inputValue;
        }

        /// <summary>
        /// Example: multiply with 0.5 turns 20 into 10, and additive with 5 turns 20 into 25. The
        /// level is read on each call.
        /// </summary>
        private float GetModifiedValue(float input)
        {
            if (multiply)
            {
                return input * modifyValue.GetValue(Level);
            }
            else
            {
                return input + modifyValue.GetValue(Level);
            }
        }
    }
}
