/*
 * Moves a fish-like object toward a destination only while a sphere check finds water around it.
 * It turns the fish by yaw only and hands gravity to the Rigidbody whenever the fish leaves the
 * water. Init attaches or reuses a Rigidbody and CapsuleCollider configured from the owner, and
 * SetDestination stores the target and clears the stopped flag. Each Update then moves the fish
 * through Rigidbody.MovePosition until it sits exactly on the target and faces it. SamplePosition
 * pulls a requested point toward the fish with two linecasts, one against water and one against
 * obstacles.
 */
using UnityEngine;
using RaycastHit = UnityEngine.RaycastHit;

namespace Garrato.AI
{
    [CreateAssetMenu(menuName = "Garrato/AI/Navigator/Fish Navigator")]
    public class FishNavigator : Navigator
    {
        public float waterCheckRadius = 0.3f;
        public float speedMultiplier = 1f;
        public float rotationSpeed;
        public float waterTopDistance = 0.5f;
        public LayerMask waterLayerMask;
        public LayerMask hitLayerMask;
        public bool alwaysEnableGravity;
        /// <summary>
        /// Starts stopped, so the fish stays still until SetDestination is called.
        /// </summary>
        bool isStopped = true;
        Rigidbody rigidBody;
        CapsuleCollider collider;
        Vector3 targetPosition;
        Vector3 velocity;

        /// <summary>
        /// Set stores value times speedMultiplier in the base property and get divides it back out.
        /// Update moves at the stored value, so with speedMultiplier 2, setting 3 moves the fish 6
        /// units per second while Speed still reads 3.
        /// </summary>
        public override float Speed { get => base.Speed / speedMultiplier; set => base.Speed = value * speedMultiplier; }
        public override Vector3 Destination => targetPosition;
        public override bool CanNavigate => true;
        public override bool IsStopped { get => isStopped; set => isStopped = value; }
        public override float RemainingDistance => Vector3.Distance(Transform.position, targetPosition);
        public override Vector3 Velocity => velocity;

        public override void Init(INavigatorOwner owner, GameObject gameObject)
        {
            base.Init(owner, gameObject);

            if(owner.PhysicsType != NavigatorPhysicsType.None)
            {
                this.rigidBody = gameObject.GetComponent<Rigidbody>();
                if(this.rigidBody == null)
                {
                    this.rigidBody = gameObject.AddComponent<Rigidbody>();
                }

                // All rotation axes are frozen so collisions cannot spin the body; Update turns
                // the fish by writing Transform.rotation directly instead.
                this.rigidBody.constraints = RigidbodyConstraints.FreezeRotationX |
                                             RigidbodyConstraints.FreezeRotationY |
                                             RigidbodyConstraints.FreezeRotationZ;
                this.rigidBody.mass = owner.RigidBodyMass;
                // Update reassigns useGravity every frame, so this owner value only holds until
                // the first Update.
                this.rigidBody.useGravity = owner.EnableGravity;
            }

            if (owner.EnableCollider)
            {
                this.collider = gameObject.GetComponent<CapsuleCollider>();
                if (this.collider == null)
                {
                    this.collider = gameObject.AddComponent<CapsuleCollider>();
                }

                this.collider.height = owner.ColliderHeight;
                this.collider.radius = owner.ColliderRadius;
                this.collider.center = owner.ColliderCenter;
            }
        }

        public override void Update()
        {
            bool isInWater = IsInWater();
            // Gravity acts only while out of water, unless alwaysEnableGravity forces it on.
            rigidBody.useGravity = !isInWater || alwaysEnableGravity;

            if (!this.IsStopped && isInWater)
            {
                // MoveTowards never overshoots, so the fish lands exactly on the target, which the
                // equality check below relies on.
                rigidBody.MovePosition(Vector3.MoveTowards(Transform.position, targetPosition, base.Speed * Time.deltaTime));

                // The look vector runs from fish to target and is flattened to the horizontal
                // plane, so turning is yaw only.
                Vector3 lookVec = targetPosition - Transform.position;
                lookVec.y = 0;

                Quaternion rotation = Quaternion.LookRotation(lookVec, Vector3.up);
                if (Transform.rotation != rotation)
                {
                    Transform.rotation = Quaternion.RotateTowards(Transform.rotation, rotation, rotationSpeed * Time.deltaTime);
                }

                // Stopping needs both an exact position match and a finished turn; until both
                // hold, Update keeps moving and rotating.
                if(Transform.position == targetPosition && Transform.rotation == rotation)
                {
                    IsStopped = true;
                }
            }
        }

        public override void SetDestination(Vector3 destination)
        {
            this.targetPosition = destination;
            this.IsStopped = false;
        }

        bool IsInWater()
        {
            return Physics.CheckSphere(
                Transform.position,
                waterCheckRadius,
                waterLayerMask);
        }

        public override bool SamplePosition(Vector3 position, float maxPosition, out NavigatorHit hit)
        {
            hit = new NavigatorHit();
            
            // A fish out of water rejects every sample and leaves the hit empty.
            if (!IsInWater())
                return false;

            // The line runs from the requested point toward the fish and counts trigger colliders.
            // A point outside the water is therefore pulled onto the first water collider met on
            // the way in.
            if (Physics.Linecast(position, Transform.position, out RaycastHit waterHit, waterLayerMask, QueryTriggerInteraction.Collide))
            {
                Debug.DrawLine(position, waterHit.point, Color.blue);
                position = waterHit.point;
            }

            // If something on hitLayerMask blocks the path, the point is moved back toward the
            // fish, along the unit vector from the point toward the fish.
            if (Physics.Linecast(Transform.position, position, out RaycastHit stopHit, hitLayerMask, QueryTriggerInteraction.Ignore))
            {
                Debug.DrawLine(position, stopHit.point, Color.red);

                Vector3 direction = (Transform.position - position).normalized;
                position = stopHit.point + direction * waterTopDistance;
            }

            // Worked case: with waterTopDistance 0.5, a point 10 units away and a block 6 units
            // from the fish, the result lies 5.5 units from the fish. Distance is recomputed from
            // that final position.
            hit.position = position;
            hit.distance = Vector3.Distance(Transform.position, hit.position);

            return true;
        }
    }
}
