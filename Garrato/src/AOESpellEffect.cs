/*
 * Casts an area effect centred on the owner. TriggerAOE spawns the area visual, gathers the
 * characters within the leveled radius through GetAppliedCharacters, and gives each one the status
 * effect, damage and knockback. PassesFilter decides from the relationship value which characters
 * count, and both casting and AI scoring go through it, except that player casters skip it when
 * targets are gathered. GetAIValue turns the filter result and the distance into a score, and the
 * aim check reports whether anyone stands within range of the caster.
 */
using System.Collections.Generic;
using UnityEngine;
using RG.ImGui;
using Garrato.Utility;

namespace Garrato
{
    [System.Serializable]
    public class AOESpellEffect : SpellEffect, IRangedSpellEffect
    {

        [SerializeField] protected LeveledLeveledStatusEffect aoeEffect = new LeveledLeveledStatusEffect();

        [SerializeField] protected LeveledFloat effectRadius = new LeveledFloat();

        [Header("Damage")]
        [SerializeField] protected LeveledFloat applyDamage = new LeveledFloat();
        [SerializeField] protected DamageForm applyDamageForm;

        [SerializeField] protected LeveledFloat knockbackStrength = new LeveledFloat();
        [SerializeField] protected LeveledFloat knockbackHeight = new LeveledFloat();


        [Header("Filter")]
        [SerializeField] protected bool applyToSelf = false;
        [SerializeField] protected bool targetEnemies = false;
        [SerializeField] protected bool targetFriends = false;
        [SerializeField] protected bool targetAllys = false;

        [Header("AI")]
        [SerializeField] protected LeveledFloat aiCost = new LeveledFloat();
        [SerializeField] protected LeveledFloat distanceAICost = new LeveledFloat();

        [Header("VFX")]
        [SerializeField] protected GameObject aoePrefab;
        [SerializeField] protected bool applyColorToAoeEffect = false;
        [SerializeField] protected VisualEffect onTargetTriggerEffect = new VisualEffect();

        bool IRangedSpellEffect.GetAimDirection(Vector3 startPosition, Vector3 targetPosition, CharacterBase caster, float spellLevel, out Vector3 direction)
        {
            direction = targetPosition - startPosition;

            // The hit test uses the caster's own position rather than startPosition or
            // targetPosition, because the area is centred on the owner when cast. It succeeds when
            // at least one character would be affected.
            return GetAppliedCharacters(caster, caster.transform.position, spellLevel).Count > 0;
        }

        public override float GetAIValue(float level, CharacterBase caster, IEffectable target = null)
        {
            if (target is not CharacterBase casterTarget)
                return -1;

            if (!PassesFilter(caster, casterTarget))
                return -1;

            float distance = Vector3.Distance(caster.transform.position, casterTarget.transform.position);


            float trueRadius = effectRadius.GetValue(level);
            // Outside the radius the score grows with the gap: radius 5 and distance 8 give 3 ×
            // distanceAICost. Any gap under 1, such as distance 5.4, is raised to 1 so the cost
            // never shrinks toward zero.
            if (distance > trueRadius)
            {
                float excessDistance = distance - trueRadius;
                if (excessDistance < 1f)
                    excessDistance = 1f;

                return distanceAICost.GetValue(level) * excessDistance;
            }

            return aiCost.GetValue(level);
        }

        public override void ForceCast(Vector3 position, Vector3 direction)
        {
            // position and direction are ignored, so the area always centres on the owner.
            TriggerAOE(Owner.transform.position);
        }

        private void TriggerAOE(Vector3 position)
        {
            AppliedColor targetColor = null;

            // The colour comes from the status effect when one is set, else from the spell. When
            // coloring is off it stays null.
            if (applyColorToAoeEffect)
            {
                if (aoeEffect.StatusEffect != null)
                {
                    targetColor = aoeEffect.StatusEffect.Color;
                }
                else
                {
                    targetColor = spellData.Color;
                }
            }

            VisualEffectUtilities.SpawnAOEEffect(aoePrefab, position, true, effectRadius.GetValue(Level), Owner, targetColor);


            foreach (CharacterBase character in GetAppliedCharacters(Owner, position, Level))
            {
                if (aoeEffect.StatusEffect != null)
                {
                    character.ApplyEffect(aoeEffect.GetLeveledStatusEffect(Level), Owner, StatusEffectVisibility.ShowEverywhere, true);

                }
                if (applyDamage.GetValue(Level) > 0)
                {
                    character.Stats.Damage(applyDamage.GetValue(Level), new DamageContext(character, applyDamageForm));
                }
                if (knockbackStrength.GetValue(Level) > 0 || knockbackHeight.GetValue(Level) > 0)
                {
                    // Pushes away from the owner on the ground plane, then sets the lift
                    // separately: an owner-to-target offset of (3, 2, 4) with height 0.5 becomes
                    // (0.6, 0.5, 0.8). A target straight above the owner gets a zero horizontal
                    // part.
                    Vector3 knockbackDirection = character.transform.position - Owner.transform.position;
                    knockbackDirection.y = 0;
                    knockbackDirection.Normalize();
                    knockbackDirection.y = knockbackHeight.GetValue(Level);
                    character.Navigator.Knockback(knockbackDirection, knockbackStrength.GetValue(Level));
                }
                // Plays at the area centre, once for each affected character.
                onTargetTriggerEffect.PlayEffect(position, Owner);
            }
        }


        private bool PassesFilter(CharacterBase caster, CharacterBase target)
        {
            float targetRelationValue = caster.Relationships.CalculateRelationship(target, false);
            // When targetEnemies is set, only a relationship value of -2 or lower passes. When it
            // is not set, any negative value excludes the target. targetAllys further requires a
            // direct ally.
            if (targetEnemies && targetRelationValue > -2f)
                return false;
            if (!targetEnemies && targetRelationValue < 0f)
                return false;
            if (targetAllys && !caster.Relationships.AreDirectAllies(target))
                return false;
            return true;
        }

        private List<CharacterBase> GetAppliedCharacters(CharacterBase caster, Vector3 position, float spellLevel)
        {
            List<CharacterBase> applyCharacters = new List<CharacterBase>();

            foreach (CharacterBase character in WorldSingleton<CharacterManager>.Instance.GetCharactersInArea(position, effectRadius.GetValue(spellLevel), true))
            {
                if (character == caster && !applyToSelf)
                    continue;

                // Player casters bypass the relationship filter, so only applyToSelf limits whom
                // they hit.
                if (caster is not PlayerCharacter && !PassesFilter(caster, character))
                    continue;
                applyCharacters.Add(character);
            }
            return applyCharacters;
        }
    }
}
