/*
 * An action that reads a faction's float variable for a character, combines it with a blackboard
 * value through the chosen operation, and writes the result back.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using ParadoxNotion;

namespace Garrato.Nodes
{
    [Name("Set Quest Float")]
    [Category("Character/Variable")]
    [Description("Set a faction float variable")]
    public class SetFactionFloatAction : RaltadexActionTask
    {
        public CharacterGraphRef character = new CharacterGraphRef();

        public Faction faction;
        public string variableID;
        public OperationMethod Operation;
        public BBParameter<float> value;

        protected override string info
        {
            get
            {
                if (faction == null)
                {
                    return $"FACTION NOT SET";
                }
                return string.Format("Set (F) {0}{1}{2}", variableID, OperationTools.GetOperationString(Operation), value);
            }
        }
        protected override void OnExecute()
        {
            var c = character.GetCharacter(this);

            // A missing faction or character skips the write, but the action still ends with
            // success.
            if (faction == null || c == null)
            {
                EndAction(true); return;
            }

            // With Add, a stored 3 and a value of 2 give 5. The final 1f is the extra argument
            // that OperationTools.Operate takes.
            faction.SetVariable(c, variableID, OperationTools.Operate(
                faction.GetVariable<float>(c, variableID), value.value, Operation, 1f));

            EndAction(true);
        }
    }
}
