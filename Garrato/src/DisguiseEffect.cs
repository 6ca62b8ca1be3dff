/*
 * Raises the target character's disguise value by a level-scaled amount while the effect lasts,
 * through the character's disguise modifier stack.
 */
using FlowCanvas.Nodes;
using UnityEngine;
using UnityEngine.UIElements;

namespace Garrato
{
    public class DisguiseEffect : Effect
    {
        [Tooltip("Currently, disguise functions as so: the closer total disguiseAmount is to 100, the closer the faction relationships will be moved to 0")]
        [SerializeField] protected LeveledFloat disguiseAmount = new LeveledFloat();

        public override void CreateState()
        {
            if (TargetCharacter != null)
                TargetCharacter.Stats.ModifyDisguise.RegisterMod(Mod, -1);
        }

        /// <summary>
        /// The mod adds its amount, so several disguise effects sum. Example: amounts of 30 and 50
        /// raise a base of 0 to 80.
        /// </summary>
        private float Mod(float val)
        {
            return val + disguiseAmount.GetValue(Level);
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
            if (TargetCharacter != null)
                TargetCharacter.Stats.ModifyDisguise.UnregisterMod(Mod);
        }
    }
}
