/*
 * Base class for status-effect behaviours. Init binds the effect to its status effect instance and
 * data. The protected shortcuts read target, applier and level from that instance, so Init must
 * come before CreateState, Update or Remove. Subclasses apply their changes in CreateState and
 * undo them in Remove, and saving or loading goes through EffectState.
 */
using Garrato.Dialog;
using FlowCanvas.Nodes;
using System;

using UnityEngine;

using Object = System.Object;

namespace Garrato
{
    [System.Serializable]
    public abstract class Effect
    {
        protected StatusEffectInstance statusEffectInstance;
        protected StatusEffectData statusEffectData;

        public abstract float GetAIValue(float level, StatusEffectData.AIStatusEffectType type, IEffectable target = null);

        public abstract void CreateState();

        public abstract void Update();

        public abstract void Remove();

        protected IEffectable Applier => statusEffectInstance.applier;
        protected IEffectable Target => statusEffectInstance.target;
        protected CharacterBase ApplierCharacter => statusEffectInstance.ApplierCharacter;
        protected CharacterBase TargetCharacter => statusEffectInstance.TargetCharacter;
        protected float Level => statusEffectInstance.level;

        /// <summary>
        /// Overrides should call the base version, or the shortcuts and statusEffectData stay
        /// unset.
        /// </summary>
        public virtual void Init(StatusEffectInstance instance)
        {
            statusEffectInstance = instance;
            statusEffectData = instance.statusEffect;
        }

        /// <summary>
        /// Loading ignores the saved state and reapplies the effect through CreateState.
        /// </summary>
        public void LoadState(EffectState state)
        {
            CreateState();
        }

        public virtual EffectState SaveState()
        {
            return SaveState(new EffectState());
        }

        /// <summary>
        /// Returns the state unchanged by default; subclasses can override this to fill it.
        /// </summary>
        public virtual EffectState SaveState(EffectState state)
        {
            return state;
        }

        public virtual void OnInventoryHover(bool hovered, float level, float lifetime)
        {

        }
    }

    public class EffectState
    {

    }
}
