/*
 * Flow node that sets where an NPC will be teleported once it despawns, using a location quest
 * object's position and map. When teleportRandomInRadius is on, the point is moved to a random
 * spot within the location's radius on the horizontal plane. A call on the character port restarts
 * the node's graph hooks.
 */
using FlowCanvas;
using FlowCanvas.Nodes;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace Garrato.Nodes
{
    [Name("Set Despawning-Teleporting Position", order: 10)]
    [Category("Flow Controllers")]
    [Description("Sets the location the NPC will teleport to after they despawn")]
    [ExposeAsDefinition]
    public class SetNPCDespawnPositionNode : RaltadexFlowNode
    {
        public CharacterGraphRef character = new CharacterGraphRef();
        [QuestObjectFilter(typeof(Questing.LocationQuestObject))] public QuestObjectGraphRef locationQuestObject = new QuestObjectGraphRef();
        public bool teleportRandomInRadius;
        FlowOutput output;

        protected override void RegisterPorts()
        {
            AddFlowInput("In", Begin);
            output = AddFlowOutput("Out");
            character.RegisterRecordPort("character", this, "character", Refresh);
        }

        private void Refresh(Flow flow)
        {
            // Stopping before starting lets the hooks run again for the newly supplied character.
            OnGraphStoped();
            OnGraphStarted();
        }

        private void Begin(Flow f)
        {
            RecordSystem.NPCRecord npcRecord = (RecordSystem.NPCRecord)character.GetRecord(this);
            Questing.LocationQuestObject location = locationQuestObject.GetObject<Questing.LocationQuestObject>(this);
            // Both the location and the record must resolve; otherwise nothing is set, but flow
            // still continues.
            if (location != null && npcRecord != null)
            {
                Vector3 pos = location.locationPosition;
                if (teleportRandomInRadius)
                {
                    // insideUnitCircle gives a point within radius 1, which is then scaled by the
                    // location's radius. Its x and y become world x and z, so the height is
                    // unchanged: an offset of (0.5, -0.2) with radius 10 shifts the point by 5 on
                    // x and -2 on z.
                    Vector2 offset = Random.insideUnitCircle * location.radius;
                    pos += new Vector3(offset.x, 0f, offset.y);
                }
                // The point is paired with the location's map.
                npcRecord.SetTeleportOnceDespawn(new WorldPosition(pos, location.locationMap));
            }
            output.Call(f);
        }
    }
}
