/*
 * Rolls once at creation and stuns the target for the effect's remaining lifetime when the leveled
 * chance is greater than Random.value. Example: a chance of 0.3 stuns on rolls below 0.3.
 */
using UnityEngine;

namespace Garrato
{
    public class StunEffect : Effect
    {
        public LeveledFloat stunChance = new LeveledFloat();   

        public override float GetAIValue(float level, StatusEffectData.AIStatusEffectType type, IEffectable target = null)
        {
            return 0f;
        }

        public override void CreateState()
        {
            if (stunChance.GetValue(Level) > UnityEngine.Random.value)
            {
                TargetCharacter?.Stun(TargetCharacter.transform.position, new DamageContext(), statusEffectInstance.GetRemainingLifetime());
            }
        }

        public override void Update()
        {

        }
        public override void Remove()
        {

        }
    }
}
