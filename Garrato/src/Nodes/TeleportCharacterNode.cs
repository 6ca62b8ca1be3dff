/*
 * A flow node that moves a character to a WorldPosition. A spawned character is moved at once:
 * TeleportFar crosses maps, TeleportClose moves within the current map, and any pending teleport
 * on its NPC record is cleared. An unspawned NPC instead gets the destination stored through
 * SetTeleportOnceDespawn, with its record rotation set if requested, and Out fires, optionally
 * after a delay. If neither a character nor an NPC record is found, Out is never called.
 */
using UnityEngine;
using FlowCanvas;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using Garrato.RecordSystem;
using Garrato.Utility;

namespace Garrato.Nodes
{
    [Category("Character")]
    [Name("Teleport Character")]
    public class TeleportCharacterNode : RaltadexFlowNode
    {
        public CharacterGraphRef character = new CharacterGraphRef();

        public bool reloadAllNPCs;

        public bool applyRotation;

        /// <summary>
        /// This applies only on the unspawned path. When true, Out is delayed through
        /// CoroutineManager.RunMultiFrameCoroutine with a count of 2.
        /// </summary>
        public bool waitUntilSpawned = true;

        FlowOutput output;
        ValueInput<WorldPosition> worldPosition;
        ValueInput<Vector3> rotation;

        protected override void RegisterPorts()
        {
            AddFlowInput("In", Begin);
            output = AddFlowOutput("Out");

            worldPosition = AddValueInput<WorldPosition>("World Position");
            rotation = AddValueInput<Vector3>("Rotation");
        }
        private void Begin(Flow f)
        {
            var npc = character.GetCharacter(this);

            if (npc != null)
            {
                var npcRecord = npc.Record as NPCRecord;
                if (npcRecord != null)
                {
                    npcRecord.ClearTeleportOnceDespawn();
                }

                if (worldPosition.value.map != WorldManager.instance.currentMap)
                {
                    npc.TeleportFar(worldPosition.value.position, worldPosition.value.map, reloadAllNPCs);
                }
                else
                {
                    npc.TeleportClose(worldPosition.value.position);
                }

                if (applyRotation)
                {
                    // Only the Y angle is kept, so the character turns but does not tilt. The
                    // unspawned path below applies all three angles to the record's transform.
                    npc.SetRotation(new Vector3(0, rotation.value.y, 0));
                }
                output.Call(f);
            }
            else
            {
                var npcRecord = character.GetRecord(this) as NPCRecord;

                if (npcRecord != null)
                {
                    if (applyRotation)
                    {
                        npcRecord.transform.rotation = Quaternion.Euler(rotation.value);
                    }

                    npcRecord.SetTeleportOnceDespawn(worldPosition.value);

                    if (waitUntilSpawned)
                    {
                        CoroutineManager.RunMultiFrameCoroutine(2, () => output.Call(f));
                    }
                    else
                    {
                        output.Call(f);
                    }
                }
            }
        }
    }
}
