/*
 * While active, shifts the target's final relationship values by a leveled amount. It does this
 * through a modifier registered on the target's relationship system, and only for values inside a
 * range. Remove unregisters the modifier.
 */
namespace Garrato
{
    public class ModifyGlobalRelationshipEffect : Effect
    {
        public LeveledFloat relationshipModifier = new LeveledFloat(1f);

        /// <summary>
        /// The bounds are inclusive; values outside them pass through unchanged.
        /// </summary>
        public float minRelationshipToModify = -1000f;

        public float maxRelationshipToModify = 1000f;

        public override void CreateState()
        {
            if (TargetCharacter == null)
                return;

            TargetCharacter.Relationships.ModifyFinalRelationship.RegisterMod(Modify);
        }

        /// <summary>
        /// Example: range -1000 to 1000 and modifier 10 turn 50 into 60, while 1200 stays 1200.
        /// </summary>
        private float Modify(float currentValue, CharacterBase character)
        {
            if (currentValue < minRelationshipToModify || currentValue > maxRelationshipToModify)
                return currentValue;

            return currentValue + relationshipModifier.GetValue(Level);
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
            if (TargetCharacter == null)
                return;

            TargetCharacter.Relationships.ModifyFinalRelationship.UnregisterMod(Modify);
        }
    }
}
