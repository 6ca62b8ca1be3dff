/*
 * Creates non-player characters and registers each one as an NPCRecord under a fresh GUID in the
 * master record table. Asset-based overloads take a child instance of the CharacterData and then
 * call SpawnNPCInstancedCharacterData, which sets the level, spawns, rotates, registers the record
 * and calls CreateState. The state-based overload rebuilds a character from saved state and calls
 * LoadState instead. FixPosition optionally snaps positions to the navmesh or to the floor below,
 * and SpawnNPCInRadius retries random offsets until one passes it.
 */
using Garrato.Item;
using Pathfinding;
using UnityEngine;

namespace Garrato
{
    public class NPCSpawningUtility
    {
        /// <summary>
        /// Selects how FixPosition adjusts a spawn point. With none, the position is used
        /// unchanged.
        /// </summary>
        public enum SpawnPositionType
        {
            none, 
            navmesh, 
            raycastFloor
        }

        /// <summary>
        /// Shorthand overloads that supply an empty instance data object and zero Euler rotation,
        /// which is the identity rotation.
        /// </summary>
        public static NonPlayerCharacter SpawnNPC(CharacterData characterDataAsset, Vector3 position, LevelValue level)
        {
            return SpawnNPC(characterDataAsset, new CharacterInstanceData(), position, Quaternion.Euler(Vector3.zero), level);
        }

        public static NonPlayerCharacter SpawnNPC(CharacterData characterDataAsset, CharacterInstanceData instanceData, Vector3 position, LevelValue level)
        {
            return SpawnNPC(characterDataAsset, instanceData, position, Quaternion.Euler(Vector3.zero), level);
        }

        /// <summary>
        /// Recreates a character from saved state. It returns null when the state or its character
        /// data parameter is missing.
        /// </summary>
        public static NonPlayerCharacter SpawnNPC(CharacterBaseState state, SaveReason reason, Vector3 position, Quaternion rotation)
        {
            if (state == null || state.characterDataParameter == null)
            {
                return null;
            }


            CharacterData characterDataInstance = ParameterizedObject.CreateInstanceFromState(state.characterDataParameter, null) as CharacterData;

            NonPlayerCharacter npc = NonPlayerCharacter.SpawnCharacter(position, characterDataInstance, state.instanceData);
            // Moves the character to the target position after creation and then applies the saved
            // rotation's Euler angles.
            npc.TeleportFar(position);
            npc.SetRotation(rotation.eulerAngles);

            RecordSystem.NPCRecord record = new RecordSystem.NPCRecord(npc);
            npc.Record = record;
            GarratoGame.instance.worldData.masterRecordTable.AddRecord(System.Guid.NewGuid().ToString(), record, "instances", "characters");
            // The saved state is loaded after the record is attached, unlike the fresh path, which
            // calls CreateState.
            npc.LoadState(state, reason);

            return npc;
        }

        /// <summary>
        /// Returns null for missing data. It also returns null when snapping fails and
        /// failIfPositionTypeFails is set. If snapping fails without that flag, the unchanged
        /// position is used.
        /// </summary>
        public static NonPlayerCharacter SpawnNPC(CharacterData characterDataAsset, CharacterInstanceData instanceData, Vector3 position, Quaternion rotation, LevelValue level, SpawnPositionType positionType = SpawnPositionType.none, bool failIfPositionTypeFails = false, CharacterBase.SpawnCharacterSettings settings = null)
        {
            if (characterDataAsset == null)
            {
                return null;
            }


            if (!FixPosition(positionType, ref position) && failIfPositionTypeFails)
            {
                return null;
            }

            CharacterData characterDataInstance = ParameterizedObject.CreateChildInstance(characterDataAsset) as CharacterData;
            // Passes none, because the position was already adjusted above and must not be snapped
            // a second time.
            return SpawnNPCInstancedCharacterData(characterDataInstance, instanceData, position, rotation, level, SpawnPositionType.none, failIfPositionTypeFails, settings);
        }
        
        /// <summary>
        /// Expects an already instanced CharacterData, because the level is written straight into
        /// it.
        /// </summary>
        public static NonPlayerCharacter SpawnNPCInstancedCharacterData(CharacterData characterData, CharacterInstanceData instanceData, Vector3 position, Quaternion rotation, LevelValue level, SpawnPositionType positionType = SpawnPositionType.none, bool failIfPositionTypeFails = false, CharacterBase.SpawnCharacterSettings settings = null)
        {
            if (!FixPosition(positionType, ref position) && failIfPositionTypeFails)
            {
                return null;
            }

            characterData.startingLevel.Set(level);
            NonPlayerCharacter npc = NonPlayerCharacter.SpawnCharacter(position, characterData, instanceData, null, settings);
            npc.SetRotation(rotation.eulerAngles);

            RecordSystem.NPCRecord record = new RecordSystem.NPCRecord(npc);
            npc.Record = record;
            GarratoGame.instance.worldData.masterRecordTable.AddRecord(System.Guid.NewGuid().ToString(), record, "instances", "characters");
            // Initialises the character's fresh state only after the record has been registered.
            npc.CreateState();
            return npc;
        }



        public static NonPlayerCharacter SpawnNPCInRadius(CharacterData characterDataAsset, LevelValue level, Vector3 position, float maxValue, SpawnPositionType positionType = SpawnPositionType.none)
        {
            return SpawnNPCInRadius(characterDataAsset, level, position, Quaternion.identity, maxValue, 0, positionType);
        }

        public static NonPlayerCharacter SpawnNPCInRadius(CharacterData characterDataAsset, LevelValue level, Vector3 position, float maxValue, float minValue, SpawnPositionType positionType = SpawnPositionType.none)
        {
            return SpawnNPCInRadius(characterDataAsset, level, position, Quaternion.identity, maxValue, minValue, positionType);
        }


        /// <summary>
        /// Makes up to 20 attempts and returns null if none succeeds. The random offset lies in a
        /// square of half-width maxValue on the XZ plane, not in a circle.
        /// </summary>
        public static NonPlayerCharacter SpawnNPCInRadius(CharacterData characterDataAsset, LevelValue level, Vector3 position, Quaternion rotation, float maxValue, float minValue, SpawnPositionType positionType = SpawnPositionType.none)
        {
            for (int i = 0; i < 20; i++)
            {
                Vector3 pos = new Vector3(UnityEngine.Random.value * 2 - 1, 0, UnityEngine.Random.value * 2 - 1);
                pos *= maxValue;

                // Each axis component closer to zero than minValue is pushed out to ±minValue. For
                // example, with maxValue 10 and minValue 3, a raw x of 1 becomes 3. A component of
                // exactly 0 is left as it is.
                if (pos.x > 0 && pos.x < minValue)
                {
                    pos.x = minValue;
                }
                if (pos.x < 0 && pos.x > -minValue)
                {
                    pos.x = -minValue;
                }
                if (pos.z > 0 && pos.z < minValue)
                {
                    pos.z = minValue;
                }
                if (pos.z < 0 && pos.z > -minValue)
                {
                    pos.z = -minValue;
                }
                pos += position;

                // Rejects an attempt if snapping fails, or if the final point lies more than
                // maxValue + 1 from the centre. With maxValue 10, a corner offset of (10, 0, 10)
                // lies about 14.1 away and is rejected, while (3, 0, 9) lies about 9.5 away and is
                // accepted.
                if (!FixPosition(positionType, ref pos) || (Vector3.Distance(pos, position) > maxValue + 1))
                {
                    continue;
                }

                // Spawns with the default position type none, because pos has already been
                // adjusted.
                return SpawnNPC(characterDataAsset, new CharacterInstanceData(), pos, rotation, level);
            }
            return null;
        }

        /// <summary>
        /// Returns true when the position is usable. Navmesh snapping always succeeds by taking the
        /// nearest node's position. A floor raycast succeeds on a hit within 100 units below the
        /// point and moves the position to that hit. On a miss, the position is left unchanged and
        /// false is returned.
        /// </summary>
        private static bool FixPosition(SpawnPositionType positionType, ref Vector3 position)
        {
            if (positionType == SpawnPositionType.navmesh)
            {
                NNInfo nodeInfo = AstarPath.active.GetNearest(position);
                position = nodeInfo.position;
                return true;
            }
            else if (positionType == SpawnPositionType.raycastFloor)
            {
                for (int i = 5; i > 0; i--)
                {
                    if (Physics.Raycast(position, Vector3.down, out RaycastHit hit, 100, GarratoGame.GetStaticLayers()))
                    {
                        position = hit.point;
                        return true;
                    }
                }
            }
            return positionType == SpawnPositionType.none;
        }
    }
}
