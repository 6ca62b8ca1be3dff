/*
 * Dialogue node that closes the conversation after lowering the speaker's relationship with the
 * player to a hostile floor. `Begin` runs only when the agent is a `CharacterBase` and a player
 * exists, and the dialogue closes in every case. A reputation message is sent only when the
 * relationship actually changed and `showRelationshipModMessage` is set.
 */
using Garrato.Nodes;
using Garrato.UI;

using ParadoxNotion.Design;

using UnityEngine;

namespace Garrato.Dialog.Nodes
{
    [Color("ff1f1f")]
    [Category("Dialog")]
    public class CloseAndStartCombat : DialogFlowNode
    {
        public bool showRelationshipModMessage = true;

        protected override void RegisterPorts()
        {
            var input = AddFlowInput("input", Begin);
            StartPortRows();
            AddPortRow(new PortRow(input, null, true, true, true));
        }

        private void Begin(FlowCanvas.Flow f)
        {
            CharacterBase talkingCharacter = graphAgent as CharacterBase;
            PlayerCharacter player = PlayerCharacter.instance;

            if (talkingCharacter != null && player != null)
            {
                float rel = talkingCharacter.Relationships.CalculateRelationship(player);
                const float cutoff = -3f;
                if (rel > cutoff)
                {
                    // `delta` is the gap down to the cutoff, so a relationship of 5 gives -8.
                    // Because `rel` is above -3, `delta` is always negative, `succeeded` is false,
                    // and relationships already at or below -3 are left alone.
                    float delta = cutoff - rel;
                    talkingCharacter.Relationships.ModifyRelationshipWith(player, delta);
                    if (showRelationshipModMessage)
                    {
                        MessagingSystem.SendLegacyMessage(new ShowReputationCheckMessage() { succeeded = delta >= 0, delta = delta, characterName = talkingCharacter.characterData.CharName });
                    }
                }
            }

            Graph.CloseDialog();
        }
    }
}
