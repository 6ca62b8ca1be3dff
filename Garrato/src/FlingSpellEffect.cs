/*
 * Throws the owner itself along the given direction with the leveled knockback strength, then
 * plays one effect at the cast position and another attached to the owner at zero offset.
 */
using UnityEngine;
using RG.ImGui;
using System;

namespace Garrato
{
    [Serializable]
    public class FlingSpellEffect : SpellEffect
    {

        [SerializeField] protected LeveledFloat knockbackAmount = new LeveledFloat();

        [SerializeField] protected VisualEffect onFlingVisualEffect;
        [SerializeField] protected VisualEffect onFlingVisualEffectAttached;

        public override void ForceCast(Vector3 position, Vector3 direction)
        {
            Owner.Navigator.Knockback(direction, knockbackAmount.GetValue(Level));

            onFlingVisualEffect.PlayEffect(position, Owner);
            onFlingVisualEffectAttached.PlayEffectAtTransform(Owner.transform, Vector3.zero, Owner);
        }
    }
}
