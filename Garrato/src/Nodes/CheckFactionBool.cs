/*
 * A condition that passes when a faction's bool variable for the chosen character equals a
 * blackboard value. info builds the label shown on the node, and OnCheck performs the test.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using ParadoxNotion;

namespace Garrato.Nodes
{
    [Category("Character/Variable")]
    public class CheckFactionBool : RaltadexConditionTask
    {
        public CharacterGraphRef character = new CharacterGraphRef();
        public Faction faction;
        public string variableID;
        public BBParameter<bool> comparedValue;

        protected override string info
        {
            get
            {
                if (faction == null)
                {
                    return $"FACTION NOT SET";
                }
                return "(F) " + variableID + " == " + comparedValue?.ToString();
            }
        }
        protected override bool OnCheck()
        {
            // An unset faction makes the check fail instead of throwing, which matches the FACTION
            // NOT SET label.
            if (faction == null) return false;

            return faction.GetVariable<bool>(character.GetCharacter(this), variableID) == comparedValue.value;
        }
    }
}
