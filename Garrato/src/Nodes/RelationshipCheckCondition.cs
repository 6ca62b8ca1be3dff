/*
 * Condition task that passes when the target character's relationship toward the source compares
 * against comparedValue under compareMethod, with differenceThreshold handed to the comparison.
 * Source defaults to the player and target to the dialog NPC.
 */
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;
using UnityEngine;
using UnityEngine.UIElements;

namespace Garrato.Nodes
{
    [Category("Character")]
    [Name("Relationship Check")]
    public class RelationshipCheckCondition : ConditionTask
    {
        [FlowInfoBox("Source is the relationship owner (Usually Player), Target is who's relationship data is being changed (Usually an NPC)", HelpBoxMessageType.None)]
        public CharacterGraphRef sourceCharacter = new CharacterGraphRef(GlobalCharacterSelection.Player);

        public CharacterGraphRef targetCharacter = new CharacterGraphRef(GlobalCharacterSelection.DialogNPC);
        public CompareMethod compareMethod;
        /// <summary>
        /// The slider limits the threshold to 0 through 0.1 in the inspector.
        /// </summary>
        [SliderField(0f, 0.1f)]
        public float differenceThreshold = 0.05f;
        public BBParameter<float> comparedValue;

        protected override string info
        {
            // Editor summary naming both characters, the compare operator and comparedValue.
            get { return "Between " + sourceCharacter.GetName(this) + " and " + targetCharacter.GetName(this) + " " + OperationTools.GetCompareString(compareMethod) + " " + comparedValue; }
        }

        protected override bool OnCheck()
        {
            CharacterBase target = targetCharacter.GetCharacter(this);
            CharacterBase source = sourceCharacter.GetCharacter(this);

            // An unresolved character makes the condition false regardless of compareMethod.
            if (target == null || source == null)
                return false;

            return OperationTools.Compare(target.Relationships.CalculateRelationship(source), comparedValue.value, compareMethod, differenceThreshold);
        }
    }
}
