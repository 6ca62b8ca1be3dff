/*
 * Deals a single level-scaled hit to the target when the effect is applied. The hit is tagged with
 * the configured damage type and the effect damage form, so modifiers that filter on form can tell
 * it apart from weapon or spell hits.
 */
using Garrato.AI;
using Garrato.Dialog;
using FlowCanvas.Nodes;
using UnityEngine;

namespace Garrato
{
    public class DamageEffect : Effect
    {
        public LeveledFloat damageValue = new LeveledFloat(3f, 0f);

        public DamageType damageType;

        public override void CreateState()
        {
            // Targets that cannot take damage are skipped. The context carries both the target and
            // applier characters.
            if (!(Target is IDamagable)) { return; }

            (Target as IDamagable).Damage(damageValue.GetValue(Level),
                new DamageContext(TargetCharacter, ApplierCharacter)
                {
                    damageType = this.damageType,
                    damageForm = DamageForm.effect
                });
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

        }

    }
}
