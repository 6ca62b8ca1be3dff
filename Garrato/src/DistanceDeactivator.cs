/*
 * Switches its own GameObject off when CameraManager.CurrentCamera moves beyond
 * deactivateDistance, and back on when the camera returns. The check runs on a polling coroutine
 * hosted by CoroutineManager, so it keeps running while this object is inactive. OnDestroy stops
 * it. Distances are compared squared, against a cached square of the threshold that is rebuilt
 * after the DeactivateDistance setter changes it.
 */
using System.Collections;
using Garrato.Utility;
using UnityEngine;

namespace Garrato
{
    public class DistanceDeactivator : MonoBehaviour
    {
        [SerializeField] private float deactivateDistance = 500;
        [SerializeField] public float updateTime = 0.5f;
        /// <summary>
        /// -1 marks the cached square as stale. A real square is never negative, so the marker
        /// cannot clash with a valid value. For example, 500 caches as 250000.
        /// </summary>
        private float deactivateDistanceSquared = -1;
        private WaitForSeconds waitForSeconds;
        private Coroutine slowUpdate;

        public float DeactivateDistanceSquared
        {
            get
            {
                if (deactivateDistanceSquared == -1)
                {
                    deactivateDistanceSquared = deactivateDistance * deactivateDistance;
                }
                return deactivateDistanceSquared;
            }
        }

        public float DeactivateDistance
        {
            get { return deactivateDistance; }
            set 
            { 
                deactivateDistance = value; 
                // Invalidates the cache so the next read of DeactivateDistanceSquared squares the
                // new value.
                deactivateDistanceSquared = -1;
            }
        }

        public float UpdateTime
        {
            get
            {
                return updateTime;
            }
            set
            {
                updateTime = value;
                // The cached WaitForSeconds holds its delay, so it is rebuilt here. The running
                // loop uses the new delay from its next wait onward.
                waitForSeconds = new WaitForSeconds(updateTime);
            }
        }

        public void Start()
        {
            waitForSeconds = new WaitForSeconds(updateTime);

            // The coroutine manager runs the check, so deactivating this object does not stop it
            // and it can activate the object again; it is stopped when the object is destroyed.
            slowUpdate = CoroutineManager.RunExternalCoroutine(SlowUpdate());
        }

        private void OnDestroy()
        {
            CoroutineManager.StopACoroutine(slowUpdate);
        }

        private IEnumerator SlowUpdate()
        {
            // A random start delay of 0 to 1 seconds spreads the checks of many instances over
            // different frames.
            yield return new WaitForSeconds(Random.value);

            while (true)
            {
                CheckDistance();

                yield return waitForSeconds;
            }
        }

        private void CheckDistance()
        {
            float dist = DistanceSquared(CameraManager.CurrentCamera.transform.position, transform.position);

            // A distance exactly equal to the threshold counts as inside, so the object stays or
            // becomes active.
            if (dist > DeactivateDistanceSquared) 
            {
                if (gameObject.activeInHierarchy)
                {
                    gameObject.SetActive(false);
                }
            } else if (!gameObject.activeInHierarchy)
            {
                gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Sum of squared component differences, which avoids a square root. For example, (3,4,0)
        /// against the origin gives 9 + 16 + 0 = 25.
        /// </summary>
        private float DistanceSquared(Vector3 v1, Vector3 v2)
        {
            return Mathf.Pow(v1.x - v2.x, 2) + Mathf.Pow(v1.y - v2.y, 2) + Mathf.Pow(v1.z - v2.z, 2);
        }
    }
}
