using Garrato.Item;
using UnityEngine;

namespace Garrato
{
    [System.Serializable]
    public class RangedAttackSpellEffect : SpellEffect, IRangedSpellEffect
    {
        bool IRangedSpellEffect.GetAimDirection(Vector3 startPosition, Vector3 targetPosition, CharacterBase caster,
            float spellLevel, out Vector3 direction)
        {
            // Only the vertical component comes from the level; x and z point from the start toward
            // the target before normalizing.
            Vector3 horizontal = Vector3.ProjectOnPlane(targetPosition - startPosition, Vector3.up).normalized;
            direction = new Vector3(horizontal.x, verticalHeight.GetValue(spellLevel), horizontal.z).normalized;

            // Succeeds only while the target is within the leveled distance.
            return Vector3.Distance(startPosition, targetPosition) <= distance.GetValue(spellLevel);
        }

        [SerializeField] private LeveledFloat verticalHeight = new LeveledFloat();
        [SerializeField] private LeveledFloat distance = new LeveledFloat();
    }
}
