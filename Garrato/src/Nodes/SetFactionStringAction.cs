/*
 * Action task that overwrites a string faction variable for the referenced character with a
 * blackboard-bound value and ends with success; the write is skipped when the faction or character
 * is missing.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;

namespace Garrato.Nodes
{
    [Name("Set Faction String")]
    [Category("Character/Variable")]
    [Description("Set a faction string variable")]
    public class SetFactionStringAction : RaltadexActionTask
    {
        public CharacterGraphRef character = new CharacterGraphRef();
        public Faction faction;
        public string variableID;
        public BBParameter<string> value;

        protected override string info
        {
            get
            {
                if (faction == null)
                {
                    return $"FACTION NOT SET";
                }
                // The label always shows "=" because plain assignment is the only operation.
                return string.Format("Set (F) {0} = {1}", variableID, value);
            }
        }
        protected override void OnExecute()
        {
            // The character is resolved once, so the null check and the write use the same
            // instance.
            var c = character.GetCharacter(this);

            if (faction == null || c == null)
            {
                EndAction(true); return;
            }

            // Assigns directly; strings take no operation.
            faction.SetVariable(c, variableID, value.value);
            EndAction(true);
        }
    }
}
