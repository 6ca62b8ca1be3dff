/*
 * Action task that updates an integer faction variable for the referenced character by reading its
 * current value, applying the selected operation with a blackboard-bound operand and writing the
 * result back; it ends with success on every path, including when the faction or character is
 * missing.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using ParadoxNotion;

namespace Garrato.Nodes
{
    [Name("Set Faction Int")]
    [Category("Character/Variable")]
    [Description("Set a faction int variable")]
    public class SetFactionIntAction : RaltadexActionTask
    {
        public CharacterGraphRef character = new CharacterGraphRef();

        public Faction faction;
        public string variableID;
        public OperationMethod Operation;
        public BBParameter<int> value;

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

            if (faction == null || c == null)
            {
                // A missing faction or character skips the write but still reports success.
                EndAction(true); return;
            }

            // Same read, modify and write as the float version, using integer arithmetic.
            faction.SetVariable(c, variableID, OperationTools.Operate(faction.GetVariable<int>(c, variableID), value.value, Operation));
            EndAction(true);
        }
    }
}
