/*
 * At start, places instances of the prefab as children on a square grid of diamSpawnCount by
 * diamSpawnCount points around this object. Each point is skipped at random according to
 * spawnChance. When requested, each point is also dropped onto ground found by a short downward
 * raycast, and points with no ground are skipped.
 */
using System;
using UnityEngine;

namespace Garrato
{
    public class RadiusSpawnOnGround : MonoBehaviour
    {
        [SerializeField]
        private GameObject prefab;
        [SerializeField]
        private float radius;
        [SerializeField]
        private int diamSpawnCount;
        [SerializeField]
        [Range(0, 1)]
        private float spawnChance = 1;
        [SerializeField]
        private float groundDistance = 1;
        [SerializeField]
        private bool spawnOnGround;

        private void Start()
        {
            if (diamSpawnCount == 0) return;
            for (int i = 0; i < diamSpawnCount; i++)
            {
                for (int j = 0; j < diamSpawnCount; j++)
                {
                    // Random.value lies in 0 to 1, so spawnChance 1 keeps every point and 0 keeps
                    // almost none.
                    if (UnityEngine.Random.value > spawnChance)
                        continue;

                    // The fraction runs from 0 to (n-1)/n; with n 4 and radius 8 the offsets are
                    // 0, 2, 4, 6, and after centring -4, -2, 0, 2, so the grid is radius wide but
                    // one cell short on the positive side.
                    Vector3 position = new Vector3((float)i / diamSpawnCount, 0, (float)j / diamSpawnCount);
                    position *= radius;
                    position += transform.position - new Vector3(radius / 2, 0, radius / 2); // Centers

                    if (spawnOnGround)
                    {
                        if (Physics.Raycast(new Ray(position, Vector3.down), out RaycastHit info, groundDistance))
                            position = info.point;
                        else
                        {
                            // If the first ray finds nothing below the point, a second ray starts
                            // groundDistance/2 above it and reaches back down to it, which catches
                            // ground lying slightly above the point.
                            if (Physics.Raycast(new Ray(position + new Vector3(0, groundDistance / 2, 0), Vector3.down), out info, groundDistance / 2))
                                position = info.point;
                            else
                                continue;
                        }
                    }

                    // Activating the copy lets a disabled prefab serve as the template.
                    Instantiate(prefab, position, Quaternion.identity, transform).SetActive(true);
                }
            }
        }
    }
}
