/*
 * Serializable snapshot written by StatusEffectInstance.SaveState and read back by LoadState; the
 * order of effectStates follows the asset's effects list.
 */
using System;
using System.Collections.Generic;
using Garrato.RecordSystem;

namespace Garrato
{
    [Serializable]
    public class StatusEffectState
    {
        public StatusEffectData statusEffect;
        public float level;
        /// <summary>
        /// -1 when the instance had an unlimited lifetime.
        /// </summary>
        public float remainingLifetime;
        public StatusEffectVisibility visibility;
        public RecordReference applierCharacter;
        public List<EffectState> effectStates;
    }
}
