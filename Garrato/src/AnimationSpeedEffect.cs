/*
 * Scales the target character's animation speed while the effect is active: CreateState hooks a
 * multiplier into the animator's speed stack and Remove unhooks that same method, so both must run
 * against the same character.
 */
using FlowCanvas.Nodes;
using UnityEngine;

namespace Garrato
{
    public class AnimationSpeedEffect : Effect
    {
        public LeveledFloat speedMultiplier = new LeveledFloat(3f, 0f);

        public override void CreateState()
        {
            if (TargetCharacter == null) { return; }
            TargetCharacter.animator.ModifyAnimationSpeed.RegisterMod(ModifyAnimationSpeed);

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
            if (TargetCharacter == null) { return; }
            TargetCharacter.animator.ModifyAnimationSpeed.UnregisterMod(ModifyAnimationSpeed);
        }

        /// <summary>
        /// Scales the speed reaching this mod, so a value of 1.5 turns a current speed of 1 into
        /// 1.5. The level is read on every call.
        /// </summary>
        private float ModifyAnimationSpeed(float current)
        {
            return current * speedMultiplier.GetValue(Level);
        }


    }
}
