/*
 * Condition task that reads a string faction variable for the referenced character and tests it
 * for exact equality with a blackboard-bound value; no comparison method is offered because
 * equality is the only test.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using ParadoxNotion;

namespace Garrato.Nodes
{
    [Category("Character/Variable")]
    public class CheckFactionString : RaltadexConditionTask
    {
        public CharacterGraphRef character = new CharacterGraphRef();
        public Faction faction;
        public string variableID;
        public BBParameter<string> comparedValue;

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
            // An unassigned faction makes the condition false, matching the other faction checks.
            if (faction == null) return false;

            // String equality here is ordinal and case-sensitive.
            return faction.GetVariable<string>(character.GetCharacter(this), variableID) == comparedValue.value;
        }
    }
}
