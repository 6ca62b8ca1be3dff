/*
 * Spawns a row of prefab instances along this object's forward direction, one every perDelay
 * seconds, each destroyed after lifetime seconds. Points can be dropped onto static ground, and
 * the row can end at a wall seen from a raised origin. Each instance receives this object's owners
 * and level. When the row is finished and every instance has expired, the spawner can destroy
 * itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    public class SpawnRow : MonoBehaviour, IOwnable, ILeveledComponent
    {
        [SerializeField]
        [Tooltip("Supports disabled object")]
        private List<GameObject> prefabsToSpawn;
        [SerializeField]
        private int count = 5;
        [SerializeField]
        private float distance = 0.5f;
        [SerializeField]
        private float perDelay = 0.2f;
        [SerializeField]
        private float lifetime = 3f;

        [SerializeField]
        private bool destroySelfOnComplete = true;

        [SerializeField]
        private bool touchGround;
        [SerializeField]
        private float groundUpDistanceCheck = 1f;
        [SerializeField]
        private float groundDownDistanceCheck = 1f;
        [SerializeField]
        private bool stopIfFailGround = true;
        [SerializeField]
        private bool originRaycastCheck;
        [SerializeField]
        private float originHeight = 1;

        private OwnedObject ownable = new OwnedObject();
        OwnedObject IOwnable.OwnedObject => ownable;

        /// <summary>
        /// Count of spawned instances still within their lifetime.
        /// </summary>
        private int aliveCount = 0;

        /// <summary>
        /// Set through ILeveledComponent and passed on to each instance.
        /// </summary>
        private float level = 1;

        #region ILeveledComponent
        void ILeveledComponent.SetLevel(float level)
        {
            this.level = level;
        }
        #endregion

        private void Start()
        {
            if (prefabsToSpawn.Count == 0)
                return;

            StartCoroutine(RunAttack());
        }

        private IEnumerator RunAttack()
        {
            for (int i = 0; i < count; i++)
            {
                // The i-th point lies distance*i ahead, so the first point is this object's own
                // position; count 5 with distance 0.5 gives 0, 0.5, 1, 1.5 and 2 units.
                Vector3 targetPosition = transform.position + (transform.forward * distance * i);

                if (touchGround)
                {
                    RaycastHit info = new RaycastHit();
                    // The ray starts groundUpDistanceCheck above the point and reaches
                    // groundDownDistanceCheck below it, hitting only static layers and ignoring
                    // triggers.
                    if (Physics.Raycast(targetPosition + new Vector3(0, groundUpDistanceCheck, 0), Vector3.down, out info, groundUpDistanceCheck + groundDownDistanceCheck, GarratoGame.GetStaticLayers(), QueryTriggerInteraction.Ignore))
                    {
                        targetPosition = info.point;
                    }
                    else
                    {
                        // With no ground found, stopIfFailGround ends the row; otherwise the point
                        // is skipped without the perDelay wait, so the next point is tried in the
                        // same frame.
                        if (stopIfFailGround)
                        {
                            break;
                        }
                        else
                            continue;
                    }
                }

                if (originRaycastCheck)
                {
                    Vector3 origin = transform.position + new Vector3(0, originHeight, 0);
                    Debug.DrawLine(origin, transform.position + (transform.forward * distance * i), Color.red, 0.5f);
                    // Casts forward from originHeight above this object for distance*i; a hit on
                    // static geometry ends the row, so no point beyond a wall is spawned.
                    if (Physics.Raycast(origin, transform.forward, distance * i, GarratoGame.GetStaticLayers(), QueryTriggerInteraction.Ignore))
                    {
                        break;
                    }
                }

                // Each spawn runs as its own coroutine on this component, so lifetimes overlap
                // while the row continues; if this component is destroyed early, those coroutines
                // stop.
                StartCoroutine(SpawnPrefab(targetPosition));
                yield return new WaitForSeconds(perDelay);
            }

            if (destroySelfOnComplete)
            {
                // Waits for the last instance to expire; with the defaults the last one spawns at
                // 0.8 s and expires at 3.8 s.
                while (aliveCount > 0)
                {
                    yield return null;
                }
                Destroy(gameObject);
            }
        }

        private IEnumerator SpawnPrefab(Vector3 position)
        {
            GameObject prefab = prefabsToSpawn[UnityEngine.Random.Range(0, prefabsToSpawn.Count)];
            // A null entry returns before aliveCount is raised, so it never holds up
            // self-destruction.
            if (prefab == null)
                yield break;

            GameObject obj = Instantiate(prefab);
            obj.SetActive(true);
            obj.transform.position = position;
            OwnedObject.ApplyOwnersTo(ownable, obj);
            LevelApplier.ApplyLevel(level, obj);

            aliveCount++;
            yield return new WaitForSeconds(lifetime);
            aliveCount--;
            // The instance may already have been destroyed elsewhere; the counter is lowered
            // either way.
            if (obj != null)
                Destroy(obj);
        }
    }
}
