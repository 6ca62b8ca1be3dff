/*
 * Scales the target character's resistance to one damage type for as long as the effect lasts. A
 * handler is hooked into the resistance stack in CreateState and unhooked in Remove, and it only
 * touches queries whose type matches.
 */
using Garrato.AI;
using FlowCanvas.Nodes;
using UnityEngine;

namespace Garrato
{
    public class DamageTypeResistEffect : Effect
    {
        [SerializeField]
        private LeveledFloat modifyValue = new LeveledFloat(1, 1);

        [SerializeField]
        private DamageType damageType;

        public override void CreateState()
        {
            if (TargetCharacter == null) { return; }
            TargetCharacter.Stats.ModifyDamageTypeResistence.RegisterMod(ModifyDamageTypeResistence);
        }

        public override float GetAIValue(float level, StatusEffectData.AIStatusEffectType type, IEffectable target = null)
        {
            return 0f;
        }

        public override void Update()
        {

        }

        public override void Remove()
        {
            if (TargetCharacter == null) { return; }
            TargetCharacter.Stats.ModifyDamageTypeResistence.UnregisterMod(ModifyDamageTypeResistence);
        }

        /// <summary>
        /// The parameter has the same name as the field: this.damageType is the configured filter,
        /// and damageType is the type being queried.
        /// </summary>
        private float ModifyDamageTypeResistence(float inputValue, DamageType damageType)
        {
            if (this.damageType.MatchesDamageType(damageType))
            {
                return GetModifiedValue(inputValue);
            }
            return inputValue;
        }

        /// <summary>
        /// Always multiplicative. Example: a resistance of 0.2 with a value of 1.5 becomes 0.3.
        /// </summary>
        private float GetModifiedValue(float input)
        {
            return input * modifyValue.GetValue(Level);
        }
    }
}
