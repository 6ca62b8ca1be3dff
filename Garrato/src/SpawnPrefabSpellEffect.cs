/*
 * Instantiates prefabs at a spot resolved by the LocationSpellEffect base. The overriding
 * properties feed that base its serialized positioning settings. While a location is being chosen,
 * an optional ghost object is shown at the candidate position, then removed when the location
 * fails or is disabled. On cast, prefabs are chosen by selectionMode: one at random, every entry,
 * or the entry indexed by the clamped spell level. Each spawned prefab faces the resolved
 * direction, optionally receives the owner, and then has the level applied.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Garrato
{
    [Serializable]
    public class SpawnPrefabSpellEffect : LocationSpellEffect
    {
        /// <summary>
        /// Random spawns one entry, AllAtOnce spawns every entry at the same point, and Level
        /// spawns the entry whose index matches the spell level.
        /// </summary>
        protected enum SelectionMode
        {
            Random,
            AllAtOnce,
            Level
        }
        
        [SerializeField]
        protected List<GameObject> prefabsToSpawn;
        [SerializeField]
        protected SelectionMode selectionMode;
        
        [SerializeField]
        protected LocationMode spawnMode;
        [SerializeField]
        protected float spawnDistance;
        [SerializeField]
        protected bool forceStraightDirection;
        [SerializeField]
        protected float minDistance;
        [SerializeField]
        protected float maxDistance;

        [SerializeField]
        protected bool spawnOnGround;
        [SerializeField]
        protected float groundDistance = 3;
        
        [SerializeField]
        protected bool applyOwner = true;

        [SerializeField]
        protected bool enableScrolling = false;
        
        /// <summary>
        /// The ghost preview only runs when this is set; nothing in this class assigns it.
        /// </summary>
        protected GameObject ghostPrefab;
        /// <summary>
        /// Created lazily on the first passing location and then moved while the location keeps
        /// passing. Destroyed when the location fails or is disabled.
        /// </summary>
        private GameObject ghost;

        protected override LocationMode LocationMode => spawnMode;

        protected override float SpawnDistance => spawnDistance;

        protected override float MinDistance => minDistance;

        protected override float MaxDistance => maxDistance;

        protected override bool SpawnOnGround => spawnOnGround;
        protected override float GroundDistance => groundDistance;

        protected override bool EnableScrolling => enableScrolling;

        protected override bool ForceStraightDirection => forceStraightDirection;

        protected override void OnLocationStateChange(bool enable)
        {
            // Without a ghost prefab there is never a ghost, so the method returns without
            // checking.
            if (ghostPrefab == null)
                return;
            
            // Enabling does nothing here; the ghost only appears once UpdateLocation reports a
            // passing position.
            if (!enable && ghost != null)
            {
                GameObject.Destroy(ghost);
            }
        }

        protected override void UpdateLocation(bool passes, Vector3 position, Vector3 direction)
        {
            if(ghostPrefab == null)
                return;
            
            if (passes)
            {
                // Reuses the existing ghost so one preview object exists at a time.
                if (ghost == null)
                    ghost = GameObject.Instantiate(ghostPrefab);
                
                ghost.transform.position = position;
                ghost.transform.rotation = Quaternion.LookRotation(direction);
            }
            else if (ghost != null)
            {
                GameObject.Destroy(ghost);
            }
        }
        
        public override void ForceCast(Vector3 position, Vector3 direction)
        {
            // The base overwrites position and direction with the resolved spot; a false result
            // cancels the cast.
            if (!GetSpawnLocation(position, direction, out position, out direction))
                return;

            if (selectionMode == SelectionMode.Random)
            {
                // With an empty list, Random.Range(0, 0) returns 0, and SpawnPrefab's index check
                // then spawns nothing.
                var randomIndex = Random.Range(0, prefabsToSpawn.Count);
                SpawnPrefab(randomIndex, position, direction);
            }
            else if(selectionMode == SelectionMode.AllAtOnce)
            {
                for (int i = 0; i < prefabsToSpawn.Count; i++)
                {
                    SpawnPrefab(i, position, direction);
                }
            }
            else if (selectionMode == SelectionMode.Level)
            {
                if (prefabsToSpawn.Count > 0)
                {
                    // Clamps Level into the list's index range before rounding. For example, Level
                    // 7 with three prefabs gives index 2, and a negative level gives index 0.
                    int levelIndex = Mathf.RoundToInt(Mathf.Clamp(Level, 0, prefabsToSpawn.Count - 1));
                    SpawnPrefab(levelIndex, position, direction);
                }
            }
            
        }

        private void SpawnPrefab(int index, Vector3 position, Vector3 direction)
        {
            // Out-of-range indices and null entries are skipped silently.
            if (index < prefabsToSpawn.Count && prefabsToSpawn[index] != null)
            {
                var spawned = GameObject.Instantiate(prefabsToSpawn[index], position, Quaternion.LookRotation(direction));
                // Ownership is applied before the level so both reach the new instance before the
                // cast returns.
                if (applyOwner && Owner != null)
                    OwnedObject.ApplyOwnerTo(Owner, spawned);
                
                LevelApplier.ApplyLevel(Level, spawned);
            }
        }
    }
}
