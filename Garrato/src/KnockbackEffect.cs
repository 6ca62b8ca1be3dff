/*
 * Pushes the target character once, when the effect is applied, with a strength that depends on
 * the level. The direction runs along the line between applier and target.
 */
using FlowCanvas.Nodes;
using UnityEngine;

namespace Garrato
{
    public class KnockbackEffect : Effect
    {
        public LeveledFloat knockbackStrength = new LeveledFloat(1f, 1f);

        public override void CreateState()
        {
            // Both an applier and a target character are required.
            if (Applier == null) { return; }
            if (TargetCharacter == null) { return; }

            // The vector runs from target to applier and is not normalized; Navigator.Knockback
            // decides how to use its direction and length.
            TargetCharacter.Navigator.Knockback(Applier.GetTransform().position - TargetCharacter.transform.position, knockbackStrength.GetValue(Level));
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
