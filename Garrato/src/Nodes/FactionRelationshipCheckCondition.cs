/*
 * Condition task form of the faction relationship check: it compares faction.GetRelationship for
 * the target's record, not the inter-character value, against comparedValue.
 */
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;

namespace Garrato.Nodes
{
    [Category("Character")]
    [Name("Faction Relationship Check")]
    public class FactionRelationshipCheckCondition : ConditionTask
    {
        public CharacterGraphRef targetCharacter = new CharacterGraphRef();
        public Faction faction;
        public CompareMethod compareMethod;
        [SliderField(0f, 0.1f)]
        public float differenceThreshold = 0.05f;
        public BBParameter<float> comparedValue;

        protected override string info
        {
            // Editor summary; a null faction adds an empty string through the null-conditional, so
            // the text still builds when no faction is set.
            get { return "Between " + faction?.title + " and " + targetCharacter.GetName(this) + " " + OperationTools.GetCompareString(compareMethod) + " " + comparedValue; }
        }

        protected override bool OnCheck()
        {
            Garrato.RecordSystem.CharacterRecord record = targetCharacter.GetRecord(this);

            // A missing record or faction reports the condition as not met.
            if (record == null || faction == null)
                return false;

            return OperationTools.Compare(faction.GetRelationship(record), comparedValue.value, compareMethod, differenceThreshold);
        }
    }
}
