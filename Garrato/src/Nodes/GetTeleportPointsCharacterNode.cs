/*
 * A flow node that exposes three teleport positions stored on a character's NPC record. Each
 * getter fetches the record separately, so every read reflects the record's current state. When
 * the character has no record, or the record is not an NPCRecord, every output gives
 * WorldPosition.Null.
 */
using UnityEngine;
using FlowCanvas;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using Garrato.RecordSystem;

namespace Garrato.Nodes
{
    [Category("Character")]
    [Name("Get Character Teleport Points")]
    public class GetTeleportPointsCharacterNode : RaltadexFlowNode
    {
        public CharacterGraphRef character = new CharacterGraphRef();

        protected override void RegisterPorts()
        {
            AddValueOutput("Spawn Point", GetSpawnPoint);
            AddValueOutput("Point Before Teleport", GetPointBeforeTeleport);
            AddValueOutput("Teleport Once Despawn", GetTeleportOnceDespawn);
        }

        private WorldPosition GetSpawnPoint()
        {
            var npcRecord = character.GetRecord(this) as NPCRecord;
            if (npcRecord != null)
            {
                return npcRecord.SpawnPoint;
            }
            return WorldPosition.Null;
        }

        /// <summary>
        /// The as-cast yields null for any non-NPC record, which sends the getter to the
        /// WorldPosition.Null fallback.
        /// </summary>
        private WorldPosition GetPointBeforeTeleport()
        {
            var npcRecord = character.GetRecord(this) as NPCRecord;
            if (npcRecord != null)
            {
                return npcRecord.PointBeforeTeleport;
            }
            return WorldPosition.Null;
        }

        /// <summary>
        /// This is the pending destination that Teleport Character stores when the NPC is not
        /// spawned, and clears when it is spawned.
        /// </summary>
        private WorldPosition GetTeleportOnceDespawn()
        {
            var npcRecord = character.GetRecord(this) as NPCRecord;
            if (npcRecord != null)
            {
                return npcRecord.TeleportOnceDespawn;
            }
            return WorldPosition.Null;
        }
    }
}
