/*
 * A switchable puzzle platform that moves through a chain of waypoints. Each point's position and
 * rotation is an offset from the previous point, added to the platform's starting transform. Awake
 * puts a zero point in front of the list so the path begins at the start pose. Update advances a 0
 * to 1 progress value by the target point's speed and steps to the next point when it reaches 1.
 * At the last point it either stops or, when looping, walks the path back to the start and out
 * again. Switch calls only set isMoving, and the saved state holds the progress fields so motion
 * resumes mid-path.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    [RequireComponent(typeof(StaticSaveComponent))]
    public class MovingPlatform : PuzzleObject, ISwitchable, IComponentSaver
    {
        public List<PlatformPoint> points;
        public bool startMovingImmediately = false;
        public bool loop = true;

        bool isMoving;
        /// <summary>
        /// Set when a non-looping platform reaches its last point.
        /// </summary>
        bool atEnd;
        /// <summary>
        /// An index into points after the zero point is inserted.
        /// </summary>
        int currentTargetPoint;
        /// <summary>
        /// True while travelling back toward point 0.
        /// </summary>
        bool direction = false;
        /// <summary>
        /// Progress from 0 to 1 along the current leg.
        /// </summary>
        float amount;

        /// <summary>
        /// Captured in Awake, and all point offsets are applied relative to it. It is not saved.
        /// </summary>
        Vector3 startingPosition;
        Vector3 startingRotation;

        void IComponentSaver.Init()
        {

        }

        void IComponentSaver.CreateState()
        {

        }

        ComponentState IComponentSaver.SaveState(SaveReason reason)
        {
            return new MovingPlatformState()
            {
                isMoving = isMoving,
                atEnd = atEnd,
                currentTargetPoint = currentTargetPoint,
                direction = direction,
                amount = amount,
            };
        }

        void IComponentSaver.LoadState(ComponentState saveData, SaveReason reason)
        {
            MovingPlatformState state = (MovingPlatformState)saveData;
            isMoving = state.isMoving;
            atEnd = state.atEnd;
            currentTargetPoint = state.currentTargetPoint;
            direction = state.direction;
            amount = state.amount;
        }

        float IComponentSaver.GetAsyncCost(SceneSaver.StackMode mode)
        {
            return 0f;
        }

        void ISwitchable.SwitchOn()
        {
            isMoving = true;
        }

        void ISwitchable.SwitchOff()
        {
            isMoving = false;
        }

        void ISwitchable.Toggle()
        {
            isMoving = !isMoving;
        }

        private void Awake()
        {
            // insert fake zero point at the beginning
            PlatformPoint zeroPoint = new PlatformPoint();
            zeroPoint.targetPosition = Vector3.zero;
            zeroPoint.targetRotation = Vector3.zero;
            // After this insert, inspector point i is at index i + 1, and target 1 makes the first
            // leg run from the start pose to the first authored point.
            points.Insert(0, zeroPoint);
            currentTargetPoint = 1;

            startingPosition = transform.position;
            startingRotation = transform.rotation.eulerAngles;

            if (startMovingImmediately == true)
            {
                isMoving = true;
            }
        }

        /// <summary>
        /// In edit mode the zero point is not inserted yet, so the line from the transform to index
        /// 0 stands in for the first leg. In play mode the path is drawn relative to the platform's
        /// current position.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            if (Application.isPlaying == false)
            {
                Gizmos.DrawSphere(transform.position, 0.1f);
            }

            for (int i = 0; i < points.Count; i++)
            {
                Gizmos.color = Color.green;

                if (i > 0)
                {
                    Gizmos.DrawLine(transform.position + GetLocalPosition(i - 1), transform.position + GetLocalPosition(i));
                }
                else if (Application.isPlaying == false)
                {
                    Gizmos.DrawLine(transform.position, transform.position + GetLocalPosition(i));
                }

                Gizmos.DrawSphere(transform.position + GetLocalPosition(i), 0.1f);
            }
        }

        private void Update()
        {
            // A finished non-looping platform also gets past this check, and then returns at the
            // end-of-path branch each frame without moving.
            if (!isMoving && !atEnd)
            {
                return;
            }

            // With only the zero point there is no leg to travel.
            if (points.Count <= 1)
            {
                return;
            }

            // Speed is legs per second for the leg into the target point, so with speed 0.5
            // progress reaches 1 after 2 seconds.
            amount += (Time.deltaTime * points[currentTargetPoint].speed);

            // has reached target
            if (amount >= 1f)
            {
                // outgoing path
                if (direction == true && currentTargetPoint == 0)
                {
                    // Back at the start on the return trip, so it turns outward toward point 1.
                    direction = false;
                    currentTargetPoint += 1;
                }
                // looping back to zeroth point
                else if (direction == false && currentTargetPoint >= points.Count - 1)
                {
                    // Without looping it stops here. It returns before amount is reset and before
                    // the transform is set.
                    if (!loop)
                    {
                        isMoving = false;
                        atEnd = true;
                        return;
                    }

                    // Looping reverses along the same path, so with points 0 to 3 the order is
                    // 0,1,2,3,2,1,0,1 and so on.
                    direction = true;
                    currentTargetPoint -= 1;
                }
                else
                {
                    // decreasing path
                    if (direction == true)
                    {
                        currentTargetPoint -= 1;
                    }
                    // incrementing path
                    else
                    {
                        currentTargetPoint += 1;
                    }
                }

                // Any overshoot past 1 is dropped, and the next leg starts from 0.
                amount = 0f;
            }

            // The leg starts one index above the target when returning and one below when
            // outgoing. For example, a return trip with target 2 moves from point 3 to point 2.
            int pre = (direction == true) ? currentTargetPoint + 1 : currentTargetPoint - 1;
            int next = currentTargetPoint;

            // Interpolates between cumulative offsets and adds the result to the starting
            // position.
            transform.position = startingPosition + Vector3.Lerp(GetLocalPosition(pre), GetLocalPosition(next), amount);
            // Rotation is interpolated in Euler angles and added to the starting Euler angles
            // before it is converted to a quaternion.
            transform.rotation = Quaternion.Euler(startingRotation + Vector3.Lerp(GetLocationRotation(pre), GetLocationRotation(next), amount));
        }

        /// <summary>
        /// The cumulative sum of offsets from index 0 through index, computed by recursion. For
        /// example, offsets (0,0,0), (1,0,0) and (0,2,0) give (1,2,0) at index 2.
        /// </summary>
        private Vector3 GetLocalPosition(int index)
        {
            if (index == 0)
            {
                return points[0].targetPosition;
            }
            else
            {
                if (points.Count > 1)
                {
                    return GetLocalPosition(index - 1) + points[index].targetPosition;
                }

                return points[index].targetPosition;
            }
        }

        /// <summary>
        /// The same cumulative sum as GetLocalPosition, applied to the Euler rotation offsets.
        /// </summary>
        private Vector3 GetLocationRotation(int index)
        {
            if (index == 0)
            {
                return points[0].targetRotation;
            }
            else
            {
                if (points.Count > 1)
                {
                    return GetLocationRotation(index - 1) + points[index].targetRotation;
                }

                return points[index].targetRotation;
            }
        }

        [Serializable]
        public class PlatformPoint
        {
            /// <summary>
            /// An offset from the previous point, not a world position.
            /// </summary>
            public Vector3 targetPosition;
            public Vector3 targetRotation;
            /// <summary>
            /// How many legs per second are covered while this point is the target.
            /// </summary>
            public float speed = 1f;
        }

        [Serializable]
        public class MovingPlatformState : ComponentState
        {
            public bool isMoving;
            public bool atEnd;
            public int currentTargetPoint;
            public bool direction;
            public float amount;
        }
    }
}
