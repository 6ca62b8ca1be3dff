/*
 * Changes the target's relationship with the applier once, at creation, by the leveled amount,
 * passing modifySelf through. It does nothing when either character is missing, and Remove undoes
 * nothing.
 */
using Garrato.RecordSystem;

namespace Garrato
{
    public class RelationshipEffect : Effect
    {
        public bool modifySelf;

        public LeveledFloat relationshipModifier = new LeveledFloat(1f);

        public override void CreateState()
        {
            if (ApplierCharacter == null || TargetCharacter == null)
                return;

            TargetCharacter.Relationships.ModifyRelationshipWith(ApplierCharacter, relationshipModifier.GetValue(Level), modifySelf);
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
