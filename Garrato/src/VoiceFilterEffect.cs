/*
 * Adds a configured audio filter to the target character's voice filter collection when the effect
 * is created, and takes it out again on removal; with no target, both steps are skipped.
 * GetAIValue always returns 0.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    public class VoiceFilterEffect : Effect
    {
        public RaltadexAudioFilter filter;

        public override void CreateState()
        {
            if (TargetCharacter == null)
            {
                return;
            }

            TargetCharacter.Voice.voiceFilters.Add(filter);
        }

        public override float GetAIValue(float level, StatusEffectData.AIStatusEffectType type, IEffectable target = null)
        {
            return 0;
        }

        public override void Update()
        {

        }

        public override void Remove()
        {
            if (TargetCharacter != null)
            {
                TargetCharacter.Voice.voiceFilters.Remove(filter);
            }
        }
    }
}
