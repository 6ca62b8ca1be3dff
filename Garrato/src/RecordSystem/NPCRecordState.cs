/*
 * Save payload extending the character record state with an NPC's spawn point and teleport
 * positions.
 */
using UnityEngine;

namespace Garrato.RecordSystem
{
    public class NPCRecordState : CharacterRecordState
    {
        public WorldPosition spawnPoint;
        public WorldPosition teleportOnceDespawn;
        public WorldPosition pointBeforeTeleport;
    }
}
