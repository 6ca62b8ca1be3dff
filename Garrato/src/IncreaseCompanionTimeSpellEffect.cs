/*
 * Consumes a dead body to extend how long companions of one type stay alive. CreateTargetter sets
 * up body targeting with the hold visuals. OnCastTarget works out the added time from the body's
 * level, adds it to the kill timer of each spawned non-player companion, optionally splitting it
 * evenly, and destroys the body after a delay. CanCastSpell allows the cast only while at least
 * one companion of that type is spawned.
 */
using Garrato.RecordSystem;
using Garrato.Utility;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    [System.Serializable]
    public class IncreaseCompanionTimeSpellEffect : TargetGenericSpellEffect<DeadBodyContainer>
    {

        public LeveledFloat targetDistance = new LeveledFloat(3f, 0f);
        protected override float TargetDistance => targetDistance.GetValue(Level);

        public LeveledFloat lifetimeAddition = new LeveledFloat();
        public LeveledFloat lifetimeAdditionPerDeadLevel = new LeveledFloat();
        public bool splitBetweenCompanions;
        public CompanionType companionType;


        public bool enableSpellColoring;

        public VisualEffect onHoldStartEffect = new VisualEffect();
        public VisualEffect onHoldStopEffect = new VisualEffect();
        public VisualEffect onHoldLoopEffect = new VisualEffect();
        public VisualEffect onSelectEffect = new VisualEffect();
        public VisualEffect onDestroyBodyEffect = new VisualEffect();
        public VisualEffect onIncreaseEffect = new VisualEffect();

        public GameObject attachToDeadBodyHover;
        public GameObject attachToDeadBodyOnUse;

        public float destroyDeadBodyDelay;

        protected override SpellEffectUtilities.GenericTargetter<DeadBodyContainer> CreateTargetter()
        {
            SpellEffectUtilities.GenericTargetter<DeadBodyContainer> targetter = new SpellEffectUtilities.GenericTargetter<DeadBodyContainer>();
            // Passing null turns off the spell-coloured targeting.
            targetter.SetColor(enableSpellColoring ? spellData.Color : null);
            targetter.SetVisualEffects(onHoldStartEffect, onHoldStopEffect, onHoldLoopEffect, attachToDeadBodyHover);
            return targetter;
        }

        protected override void OnHoldTargetStart(DeadBodyContainer target)
        {
        }

        protected override void OnHoldTargetStop(DeadBodyContainer target)
        {
        }

        protected override void OnCastTarget(DeadBodyContainer target)
        {
            onSelectEffect.PlayEffect(target.transform.position);

            float lifetimeAdd = lifetimeAddition.GetValue(Level);
            // The added time is the base plus a per-level bonus scaled by the body's level: base
            // 5, bonus 2 and level 3 give 11.
            lifetimeAdd += lifetimeAdditionPerDeadLevel.GetValue(Level) * target.characterState.level;

            Dictionary<RecordReference, CompanionType> companions = Owner.Relationships.Companions;

            if (splitBetweenCompanions)
            {
                // Only spawned companions of the chosen type share the time, so with 2 of them, 11
                // becomes 5.5 each. CanCastSpell tests the same condition, so count is at least
                // one whenever that check has passed.
                int count = 0;
                foreach (KeyValuePair<RecordReference, CompanionType> companion in companions)
                {
                    if (companion.Value != companionType)
                        continue;

                    CharacterRecord companionRecord = companion.Key.GetRecord<CharacterRecord>();
                    if (companionRecord.SpawnedCharacter != null)
                    {
                        count++; // Count the companions that are present in the world.
                    }
                }
                lifetimeAdd *= 1f / (float)count;
            }

            foreach (KeyValuePair<RecordReference, CompanionType> companion in companions)
            {
                if (companion.Value != companionType)
                    continue;

                CharacterRecord companionRecord = companion.Key.GetRecord<CharacterRecord>();
                // Companions that are not spawned, or are not non-player characters, get nothing.
                if (companionRecord.SpawnedCharacter is not NonPlayerCharacter npc)
                    continue;
                npc.KillTimerController.ModKillTimer(lifetimeAdd);
                onIncreaseEffect.PlayEffect(npc.transform.position);
            }

            if(attachToDeadBodyOnUse != null)
            {
                // The prefab is parented to the body, so it is removed when the body is destroyed.
                Object.Instantiate(attachToDeadBodyOnUse, target.transform);
            }

            // The lambda keeps the target reference. The effect plays at the body's position just
            // before its object is destroyed.
            CoroutineManager.RunDelayingCoroutine(destroyDeadBodyDelay, () =>
            {
                onDestroyBodyEffect.PlayEffect(target.transform.position);
                Object.Destroy(target.gameObject);
            });
        }

        /// <summary>
        /// Filter that allows the player to disable the target if it doenst pass it.
        /// </summary>
        protected override bool AllowTarget(DeadBodyContainer target)
        {
            // Every dead body is accepted as a target.
            return true;
        }

        public override bool CanCastSpell()
        {
            // Returns true as soon as one companion of the configured type has a spawned
            // character. Companions of other types are ignored.
            Dictionary<RecordReference, CompanionType> companions = Owner.Relationships.Companions;
            foreach (KeyValuePair<RecordReference, CompanionType> companion in companions)
            {
                if (companion.Value != companionType)
                    continue;

                CharacterRecord companionRecord = companion.Key.GetRecord<CharacterRecord>();
                if (companionRecord.SpawnedCharacter != null)
                {
                    return true; // A valid companion is present
                }
            }
            return false;
        }
    }
}
