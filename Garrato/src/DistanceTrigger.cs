/*
 * Raises onEnterDistance or onLeaveDistance when CameraManager.CurrentCamera crosses a sphere of
 * radius distance around this object. A coroutine started on this component polls every updateTime
 * seconds. Each crossing flips the stored inside/outside state, then passes a random roll against
 * triggerChance before its event fires. With triggerOnce, checking stops after the first event
 * that actually fires.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace Garrato
{
    public class DistanceTrigger : MonoBehaviour
    {
        [SerializeField] private float distance = 500;
        [SerializeField] public bool triggerOnce = false;
        [SerializeField] public float updateTime = 0.5f;
        [SerializeField] public float triggerChance = 1f;
        [SerializeField] public UnityEvent onEnterDistance;
        [SerializeField] public UnityEvent onLeaveDistance;

        /// <summary>
        /// isInside is the camera side seen at the last check. triggered becomes true once any
        /// event has fired.
        /// </summary>
        bool isInside = false;
        bool triggered = false;
        private float distanceSquared = -1;
        private WaitForSeconds waitForSeconds;
        public float DistanceSquared
        {
            get
            {
                if (distanceSquared == -1)
                {
                    distanceSquared = Mathf.Sqrt(distance);
                }
                return distanceSquared;
            }
        }

        public float Distance
        {
            get { return distance; }
            set
            {
                distance = value;
                // Clears the cached value so that it is recomputed from the new distance on next
                // read.
                distanceSquared = -1;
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
                // The WaitForSeconds is rebuilt because it keeps its original delay. The loop
                // picks up the new one at its next wait.
                waitForSeconds = new WaitForSeconds(updateTime);
            }
        }

        // Visualize Distance
        public void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.green;
            // Draws the trigger radius in the editor while the object is selected.
            Gizmos.DrawWireSphere(transform.position, distance);
        }

        // Check for Distance
        public void Start()
        {
            // The starting side is recorded here, so a camera already inside at start does not
            // fire onEnterDistance on the first check.
            isInside = Vector3.Distance(CameraManager.CurrentCamera.transform.position, transform.position) < Distance;

            waitForSeconds = new WaitForSeconds(updateTime);

            StartCoroutine(SlowUpdate());
        }

        private IEnumerator SlowUpdate()
        {
            // A random 0 to 1 second start delay staggers instances so they do not all poll on the
            // same frame.
            yield return new WaitForSeconds(Random.value);

            while (true)
            {
                CheckDistance();

                yield return waitForSeconds;
            }
        }

        private void CheckDistance()
        {
            // The coroutine keeps running after a one-shot trigger fires, but each check returns
            // here at once.
            if (triggered && triggerOnce) return;

            // The plain Distance is compared with a strict less-than, so a camera exactly on the
            // radius counts as outside.
            bool inside = Vector3.Distance(CameraManager.CurrentCamera.transform.position, transform.position) < Distance;

            if (inside != isInside)
            {
                // The side is updated before the chance roll, so a failed roll uses up this
                // crossing. No event fires until the camera crosses back.
                isInside = inside;

                // Random.value is between 0 and 1 inclusive. With triggerChance 1 the test never
                // passes and the event always fires. With 0.3, a roll of 0.5 skips it.
                if (Random.value > triggerChance) return;

                triggered = true;

                if (inside)
                {
                    onEnterDistance.Invoke();
                } else
                {
                    onLeaveDistance.Invoke();
                }
            }
        }

        private float CalcDistanceSquared(Vector3 v1, Vector3 v2)
        {
            return Mathf.Pow(v1.x - v2.x, 2) + Mathf.Pow(v1.y - v2.y, 2) + Mathf.Pow(v1.z - v2.z, 2);
        }
    }
}
