/*
 * Changes the kill timers of NPCs: either every spawned companion of the target, or the target
 * itself when it is an NPC. Each NPC can be required to carry a given status effect first. With
 * singleApply the remaining time is changed once at creation. Otherwise Modify stays registered on
 * the timer's remaining-time delta until Remove walks the same selection again and unregisters it.
 */
using Garrato.RecordSystem;
using UnityEngine;

namespace Garrato
{
    public class ModifyCompanionKillTimerEffect : Effect
    {
        /// <summary>
        /// Chooses between multiplying by modifyValue and adding it.
        /// </summary>
        public bool multiply;

        public LeveledFloat modifyValue = new LeveledFloat(1f);

        /// <summary>
        /// When true, the remaining time is changed once instead of a standing modifier being
        /// registered.
        /// </summary>
        public bool singleApply = false;

        public bool applyToCompanions;

        /// <summary>
        /// When set, only NPCs that currently carry this status effect are affected.
        /// </summary>
        public StatusEffectData requireStatusEffect;

        public VisualEffect effectOnTrigger = new VisualEffect();
        public override void CreateState()
        {
            if (applyToCompanions)
            {
                // Companions are resolved through their records; any that have no spawned NPC are
                // skipped.
                foreach (var item in TargetCharacter.Relationships.Companions)
                {
                    NonPlayerCharacter character = item.Key.GetRecord<CharacterRecord>()?.SpawnedCharacter as NonPlayerCharacter;
                    if (character != null)
                    {
                        ApplyToCompanion(character);
                    }
                }
            }
            else
            {
                NonPlayerCharacter character = TargetCharacter as NonPlayerCharacter;
                if (character != null)
                {
                    ApplyToCompanion(character);
                }
            }
        }

        /// <summary>
        /// Returns early when the required status effect is missing; otherwise applies the change
        /// and plays the trigger visual at the NPC.
        /// </summary>
        private void ApplyToCompanion(NonPlayerCharacter npc)
        {
            if(requireStatusEffect != null)
            {
                bool foundEffect = false;
                foreach (var effect in npc.currentStatusEffects)
                {
                    if (effect.statusEffect == requireStatusEffect)
                    {
                        foundEffect = true;
                        break;
                    }
                }
                if (!foundEffect)
                    return;
            }

            if (singleApply)
            {
                if (multiply)
                {
                    // ModKillTimer takes a change in time, so multiply mode passes the difference.
                    // Example: 20 s remaining with factor 1.5 adds 10 s.
                    npc.KillTimerController.ModKillTimer((npc.KillTimerController.RemainingTime * modifyValue.GetValue(Level)) - npc.KillTimerController.RemainingTime);
                }
                else
                    npc.KillTimerController.ModKillTimer(modifyValue.GetValue(Level));
            }
            else
            {
                npc.KillTimerController.RemainingTimeDeltaModifier.RegisterMod(Modify);
            }
            // Played in both modes, but only for NPCs that passed the status-effect check.
            effectOnTrigger.PlayEffect(npc.transform.position, TargetCharacter);
        }

        /// <summary>
        /// Remove calls this for every resolved NPC, without repeating the status-effect check.
        /// </summary>
        private void UnapplyToCompanion(NonPlayerCharacter npc)
        {
            npc.KillTimerController.RemainingTimeDeltaModifier.UnregisterMod(Modify);
        }

        /// <summary>
        /// Standing modifier on the timer's delta. Example: factor 0.5 turns a delta of 1 into 0.5;
        /// additive value 2 turns it into 3.
        /// </summary>
        private float Modify(float input)
        {
            if (multiply)
            {
                return input * modifyValue.GetValue(Level);
            }
            else
                return input + modifyValue.GetValue(Level);
        }

        public override float GetAIValue(float level, StatusEffectData.AIStatusEffectType type, IEffectable target = null)
        {
            return 0f;
        }

        public override void Update()
        {

        }

        /// <summary>
        /// Companions are looked up again at removal, so the set reached is whichever companions
        /// are spawned at that moment.
        /// </summary>
        public override void Remove()
        {
            if (applyToCompanions)
            {
                foreach (var item in TargetCharacter.Relationships.Companions)
                {
                    NonPlayerCharacter character = item.Key.GetRecord<CharacterRecord>()?.SpawnedCharacter as NonPlayerCharacter;
                    if (character != null)
                    {
                        UnapplyToCompanion(character);
                    }
                }
            }
            else
            {
                NonPlayerCharacter character = TargetCharacter as NonPlayerCharacter;
                if (character != null)
                {
                    UnapplyToCompanion(character);
                }
            }
        }
    }
}
