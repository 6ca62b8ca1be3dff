/*
 * Condition task that fetches an untyped faction variable for the referenced character and checks
 * it for equality with a blackboard value of any type; the typed check nodes do the same lookup
 * but add comparison methods.
 */
using System;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using ParadoxNotion;

namespace Garrato.Nodes
{
    [Category("Character/Variable")]
    [Description("It's best to use the respective Condition for a type if existant since they support operations as well")]
    public class CheckFactionVariable : RaltadexConditionTask
    {
        public CharacterGraphRef character = new CharacterGraphRef();
        public Faction faction;
        public string variableID;
        public BBParameter<object> comparedValue;

        protected override string info
        {
            get
            {
                if (faction == null)
                {
                    return $"FACTION NOT SET";
                }
                // The label always shows "==" because equality is the only test this node
                // performs.
                return "(F) " + variableID + " == " + comparedValue?.ToString();
            }
        }
        /// <summary>
        /// Boxed values must share a type to be equal: a stored boxed int 1 against a compared
        /// boxed float 1f gives false.
        /// </summary>
        protected override bool OnCheck()
        {
            if (faction == null) return false;

            // object.Equals is used so boxed values compare by value, and two nulls count as
            // equal.
            return object.Equals(faction.GetVariable(character.GetCharacter(this), variableID), comparedValue.value);
        }
    }
}
