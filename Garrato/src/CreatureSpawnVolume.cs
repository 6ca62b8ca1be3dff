/*
 * Spawns random groups of creatures inside a box during Awake. The box is centred on the transform
 * and takes the world scale as its size. For each entry it picks a group count; for each group it
 * picks a centre inside the box, optionally snapped to the nav mesh, and scatters a random number
 * of creatures around that centre. A group is skipped when no nav mesh point is found for its
 * centre, and each creature gets its own cloned data.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace Garrato
{
    namespace Creature
    {
        public class CreatureSpawnVolume : MonoBehaviour
        {
            /// <summary>
            /// The IntRange bounds go to the int overload of Random.Range, whose upper bound is
            /// exclusive, so a range of 2 to 5 yields 2, 3 or 4.
            /// </summary>
            [System.Serializable]
            public struct CreatureSpawnContainer
            {
                public IntRange groupCount;
                public IntRange creaturesPerGroup;
                /// <summary>
                /// Half-width of the cube around a group's centre. Because the int overload is
                /// used, offsets are whole numbers from -distance up to distance-1.
                /// </summary>
                public int distanceInGroup;

                public CreatureData creature;

                /// <summary>
                /// Applies only to group centres; individual creature points are not checked
                /// against the nav mesh.
                /// </summary>
                public bool spawnOnNavmesh;
            }

            public List<CreatureSpawnContainer> spawns;

            /// <summary>
            /// Draws the spawn box in the Scene view, using the world scale as the size, the same
            /// as RandomPointInVolume.
            /// </summary>
            private void OnDrawGizmos()
            {
                Gizmos.color = Color.cyan;

                Vector3 size = transform.lossyScale;
                Gizmos.DrawWireCube(transform.position, size);
                Gizmos.DrawIcon(transform.position, "CreatureSpawnVolume");
                
                Gizmos.color = Color.white;
            }

            
            public void Awake()
            {
                foreach(CreatureSpawnContainer spawnData in spawns)
                {
                    int groupCount = Random.Range(spawnData.groupCount.RangeStart, spawnData.groupCount.RangeEnd);

                    for(int i = 0; i < groupCount; i++)
                    {
                        // A null centre means no nav mesh point was found, and the whole group is
                        // dropped.
                        Vector3? spawnPoint = GetSpawnPoint(spawnData);

                        if(spawnPoint != null)
                        {
                            int creaturesInGroup = Random.Range(spawnData.creaturesPerGroup.RangeStart, spawnData.creaturesPerGroup.RangeEnd);

                            for(int q = 0; q < creaturesInGroup; q++)
                            {
                                Vector3 creatureSpawnPoint = GetSpawnPoint(spawnData, spawnPoint.Value, spawnData.distanceInGroup);
                                SpawnCreature(spawnData, creatureSpawnPoint);
                            }
                        }
                    } 
                }
            }

            private Vector3? GetSpawnPoint(CreatureSpawnContainer data)
            {
                Vector3 point = new Vector3();

                if (data.spawnOnNavmesh)
                {
                    // The counter starts at 5 and the loop runs while it is at least 0, so up to
                    // six random points are tried.
                    int attempts = 5;
                    bool foundPoint = false;

                    while(attempts >= 0)
                    {
                        attempts--;
                        point = RandomPointInVolume();

                        // The search radius is twice the box's world height.
                        if(NavMesh.SamplePosition(point, out NavMeshHit hit, transform.lossyScale.y * 2, 1))
                        {
                            // Blue marks the random point and green the nav mesh hit; red below
                            // marks a miss.
                            DebugExtension.DebugWireSphere(point, Color.blue, 0.1f, 10, true);
                            DebugExtension.DebugWireSphere(hit.position, Color.green, 0.1f, 10, true);

                            point = hit.position;
                            foundPoint = true;
                            break;
                        }

                        DebugExtension.DebugWireSphere(point, Color.red, 0.1f, 10, true);
                    }
                    
                    if(foundPoint == false)
                    {
                        return null;
                    }
                }
                else
                {
                    point = RandomPointInVolume();
                }

                return point;
            }

            /// <summary>
            /// Each axis is offset on its own, so creatures fill a cube around the centre. With
            /// distance 2 around (10,0,10), x and z range from 8 to 11 and y from -2 to 1.
            /// </summary>
            private Vector3 GetSpawnPoint(CreatureSpawnContainer data, Vector3 groupLocation, int distance)
            {
                Vector3 point = new Vector3();

                point.x = Random.Range(-distance, distance);
                point.y = Random.Range(-distance, distance);
                point.z = Random.Range(-distance, distance);

                point.x += groupLocation.x;
                point.y += groupLocation.y;
                point.z += groupLocation.z;

                return point;
            }

            /// <summary>
            /// Uniform point in the box centred on the transform, aligned to the world axes. A
            /// scale of (10,2,10) gives offsets within ±5, ±1 and ±5.
            /// </summary>
            private Vector3 RandomPointInVolume()
            {
                Vector3 size = transform.lossyScale;
                Vector3 point = new Vector3();

                point.x = Random.Range(-size.x / 2, size.x / 2);
                point.y = Random.Range(-size.y / 2, size.y / 2);
                point.z = Random.Range(-size.z / 2, size.z / 2);

                point += transform.position;

                return point;
            }

            private void SpawnCreature(CreatureSpawnContainer spawnData, Vector3 position)
            {
                // Clones the data for each creature, so no two creatures share a data object.
                CreatureData data = CreatureData.CreateDataInstance(spawnData.creature);

                // Calls, by reflection, the static SpawnCreature of the type the data names,
                // passing this transform as parent so the creatures sit under the volume.
                Creature creatureInstance = (Creature)data.GetCreatureType().GetMethod("SpawnCreature").Invoke(null, new object[] { data, position, transform });
            }
        }
    }
}
