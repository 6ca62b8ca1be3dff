/*
 * Graph node that, on flow input, looks up the chosen character's record as an NPC record and
 * clears its pending teleport-on-despawn destination before passing flow on. The character
 * reference registers its own port, and a call on that port restarts the node's graph hooks.
 */
using FlowCanvas;
using FlowCanvas.Nodes;
using ParadoxNotion.Design;
using UnityEngine;
using NodeCanvas.Framework;
namespace Garrato.Nodes
{
    [Name("Clear Despawning-Teleporting Position", order: 10)]
    [Category("Flow Controllers")]
    [Description("Clears the location the NPC will teleport to after they despawn")]
    [ExposeAsDefinition]
    public class ClearNPCDespawnPositionNode : RaltadexFlowNode
    {
        public CharacterGraphRef character = new CharacterGraphRef();
        /// <summary>
        /// Passed to ClearTeleportOnceDespawn on every run; it defaults to true.
        /// </summary>
        public bool teleportToOriginalLocation = true;
        FlowOutput output;

        protected override void RegisterPorts()
        {
            AddFlowInput("In", Begin);
            output = AddFlowOutput("Out");
            character.RegisterRecordPort("character", this, "character", Refresh);
        }

        private void Refresh(Flow flow)
        {
            // Stopping before starting lets the node's graph hooks run again against the newly
            // supplied character.
            OnGraphStoped();
            OnGraphStarted();
        }

        private void Begin(Flow f)
        {
            RecordSystem.NPCRecord npcRecord = (RecordSystem.NPCRecord)character.GetRecord(this);
            if (npcRecord != null)
            {
                npcRecord.ClearTeleportOnceDespawn(teleportToOriginalLocation);
            }
            // Flow continues whether or not a record was found.
            output.Call(f);
        }
    }
}
