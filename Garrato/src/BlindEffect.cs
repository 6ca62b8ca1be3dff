/*
 * Holds two level-scaled modifiers for a blinding effect but applies nothing to the target:
 * CreateState only checks for a character and returns. Update and Remove are empty, and the AI
 * value is always zero.
 */
using FlowCanvas.Nodes;
using UnityEngine;

namespace Garrato
{
    public class BlindEffect : Effect
    {
        public LeveledFloat startPointModifier = new LeveledFloat(1, 1);
        public LeveledFloat distancePointModifier = new LeveledFloat(1, 1);

        public override void CreateState()
        {

            if (TargetCharacter == null) { return; }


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
