/*
 * An action that changes the target character's relationship toward the source character by a
 * blackboard amount. It then finishes with success.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace Garrato.Nodes
{
    [Name("Modify Relationship")]
    [Category("Character")]
    public class ModifyRelationshipAction : RaltadexActionTask
    {
        [FlowInfoBox("Character who is the relationship owner (Usually Player)")]
        public CharacterGraphRef sourceCharacter = new CharacterGraphRef(GlobalCharacterSelection.Player);

        [FlowInfoBox("Character who's relationship data is being changed (Usually an NPC)")]
        public CharacterGraphRef targetCharacter = new CharacterGraphRef(GlobalCharacterSelection.DialogNPC);

        public BBParameter<float> comparedValue;

        protected override string info
        {
            get
            {
                // The label names both characters through GetName, so it reflects the current
                // selections.
                return $"Mod Rel between (TAR){targetCharacter.GetName(this)} and (SRC){sourceCharacter.GetName(this)} by " + comparedValue?.ToString();
            }
        }

        protected override void OnExecute()
        {
            var target = targetCharacter.GetCharacter(this);
            var source = sourceCharacter.GetCharacter(this);

            // If either character cannot be resolved, nothing changes, but the action still ends
            // with success so the graph keeps running.
            if (target != null && source != null)
            {
                // The change is made on the target's Relationships, with source as the other
                // party.
                target.Relationships.ModifyRelationshipWith(source, comparedValue.value, false);
            }
            EndAction(true);
        }
    }
}
