/*
 * Action task that writes a boolean faction variable for the referenced character, either a fixed
 * false or true or the inverse of its current value, and then ends the action.
 */
using System;
using NodeCanvas.Framework;
using ParadoxNotion.Design;

namespace Garrato.Nodes
{
    [Name("Set Faction Boolean")]
    [Category("Character/Variable")]
    [Description("Set a Faction boolean variable")]
    public class SetFactionBooleanAction : RaltadexActionTask
    {
        public CharacterGraphRef character = new CharacterGraphRef();
        public enum BoolSetModes { False, True, Toggle }

        public Faction faction;
        public string variableID;
        public BoolSetModes setTo = BoolSetModes.True;

        protected override string info
        {
            get
            {
                if (faction == null)
                {
                    return $"FACTION NOT SET";
                }

                // Toggle has no fixed target, so the label omits a value; the other modes print
                // the enum name, giving for example "Set (F) x to True".
                if (setTo == BoolSetModes.Toggle)
                {
                    return "Toggle (F) " + variableID;
                }

                return "Set (F) " + variableID + " to " + setTo.ToString();
            }
        }
        protected override void OnExecute()
        {
            var c = character.GetCharacter(this);

            // A missing faction or character still ends the action with success, so the graph
            // carries on without anything being written.
            if (faction == null || c == null)
            {
                EndAction(true); return;
            }

            if (setTo == BoolSetModes.Toggle)
            {
                // A toggle reads the stored value and writes its inverse.
                faction.SetVariable(c, variableID, !faction.GetVariable<bool>(c, variableID));
            }
            else
            {
                faction.SetVariable(c, variableID, setTo == BoolSetModes.True);
            }

            EndAction();
        }
    }
}
