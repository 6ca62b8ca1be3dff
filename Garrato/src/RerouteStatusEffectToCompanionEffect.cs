/*
 * Applies a configured status effect to each spawned companion of the target when this effect is
 * created. Companions are collected first so their count is known. The level can be split evenly
 * across them, and the lifetime can be replaced by this effect's remaining lifetime. Each copy is
 * applied with this effect's applier, visibility and save state.
 */
using System.Collections.Generic;
using Garrato.RecordSystem;
using UnityEngine;

namespace Garrato
{
    public class RerouteStatusEffectToCompanionEffect : Effect
    {
        public LeveledLeveledStatusEffect statusEffect = new LeveledLeveledStatusEffect();

        public bool splitBetweenCharacters;

        public bool applySelfLifetime;

        public StatusEffectVisibility visibility;

        public override void CreateState()
        {
            // Companions whose record has no spawned character are left out of the list, so they
            // do not count toward a split.
            List<CharacterBase> characters = new List<CharacterBase>();
            foreach (var companion in TargetCharacter.Relationships.Companions)
            {
                CharacterBase character = companion.Key.GetRecord<NPCRecord>().SpawnedCharacter;
                if (character != null)
                {
                    characters.Add(character);
                }
            }

            foreach (var character in characters)
            {
                var effect = statusEffect.GetLeveledStatusEffect(Level);
                float lifetime = effect.Lifetime;
                float level = effect.Level;
                if (applySelfLifetime)
                    lifetime = statusEffectInstance.GetRemainingLifetime();

                if (splitBetweenCharacters)
                {
                    // Example: level 3 split over 2 companions gives 1.5 each. With no companions
                    // the loop never runs, so there is no division.
                    level /= characters.Count;
                }

                effect = new LeveledStatusEffect(effect.StatusEffect, level, lifetime, effect.StackMode);
                character.ApplyEffect(effect, Applier, visibility, statusEffectInstance.saveState);
            }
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
