/*
 * Flies an object toward a target by simple seek steering, accumulating velocity each frame and
 * facing along it, with no physics body involved. SetDestination only replaces the target. Update
 * does nothing while stopped or within keepDistance of the target. SamplePosition raycasts toward
 * a requested point and accepts a blocked point only when it falls short by no more than
 * maxPosition.
 */
using UnityEngine;

namespace Garrato.AI
{
    [CreateAssetMenu(menuName = "Garrato/AI/Navigator/Fly Steering")]
    public class FlySteeringNavigator : Navigator
    {
        public float maxForce;
        public float maxRotationSpeed;
        public float maxVelocity;
        public float mass;
        public float keepDistance = 1f;
        public bool enableCollision = true;
        public LayerMask collisionLayer;
        bool isStopped = false;
        Vector3 target;
        float baseSpeed;
        Vector3 steering;
        Vector3 velocity;

        public override bool IsStopped { get => isStopped; set => isStopped = value; }
        public override float RemainingDistance => Vector3.Distance(gameObject.transform.position, target);
        public override Vector3 Destination => target;
        public override bool IsGrounded => false;
        public override float Speed { get => baseSpeed; set => baseSpeed = value; }
        public override bool CanNavigate => true;

        public override void Update()
        {
            if (isStopped)
                return;
            // Inside keepDistance the position stops changing but velocity is kept, so motion
            // resumes at that speed once the target moves away.
            if (Vector3.Distance(target, Transform.position) <= keepDistance)
                return;

            steering = Seek(target);
            // Steering is capped at maxForce, divided by mass and added whole each frame. For
            // example, with maxVelocity 5, maxForce 2, mass 1 and starting at rest, velocity
            // toward the target goes 2, 4, then 5 after the cap.
            steering = Vector3.ClampMagnitude(steering, maxForce) * (1f / mass);

            velocity += steering;
            velocity = Vector3.ClampMagnitude(velocity, maxVelocity);
            Transform.position += velocity * Time.deltaTime;

            // LookRotation needs a nonzero vector, so facing only updates while the object is
            // moving.
            if (velocity != Vector3.zero)
            {
                Quaternion rot = Quaternion.LookRotation(velocity, Vector3.up);
                Transform.rotation = rot;
            }
        }

        public override void Teleport(Vector3 position)
        {
            Transform.position = position;
        }

        public override bool SamplePosition(Vector3 position, float maxPosition, out NavigatorHit hit)
        {
            hit = new NavigatorHit();

            if (enableCollision)
            {
                // This ray points from the fish toward the requested point and ends there.
                Ray ray = new Ray(Transform.position, position - Transform.position);
                if (Physics.Raycast(ray.origin, ray.direction, out RaycastHit rayHit, Vector3.Distance(Transform.position, position), collisionLayer.value))
                {
                    // With maxPosition 0, any obstacle on the way rejects the sample.
                    if (maxPosition == 0f)
                        return false;

                    // The sample is rejected when the hit point falls short of the requested point
                    // by more than maxPosition.
                    if (Vector3.Distance(Transform.position, position) - rayHit.distance > maxPosition)
                        return false;

                    // For example, a point 10 away with a hit at 7 gives a shortfall of 3. That is
                    // accepted when maxPosition is 4, returning the hit point and distance 7, and
                    // rejected when maxPosition is 2.
                    hit.position = rayHit.point;
                    hit.distance = rayHit.distance;
                    return true;
                }
            }

            // With collision off or nothing hit, the requested point is returned unchanged.
            hit.position = position;
            hit.distance = Vector3.Distance(Transform.position, position);
            return true;
        }

        /// <summary>
        /// Does not clear IsStopped, so a stopped navigator stays put after a new destination is
        /// set.
        /// </summary>
        public override void SetDestination(Vector3 destination)
        {
            target = destination;
        }

        private Vector3 Seek(Vector3 target)
        {
            // Desired velocity is full maxVelocity toward the target; subtracting the current
            // velocity also cancels motion that is not aimed at the target.
            return Vector3.Normalize(target - gameObject.transform.position) * maxVelocity - velocity;
        }
    }
}
