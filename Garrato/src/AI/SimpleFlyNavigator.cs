/*
 * Navigator asset for flying agents that glide in a straight line toward the last destination
 * given to SetDestination, with no pathfinding. Update first lifts the agent off any floor closer
 * than minHeightFromFloor, then closes in on the target until within keepDistance. Each of those
 * steps moves at most speedMultiplier times Speed per second. SamplePosition tests the straight
 * segment to a requested point against collisionLayer and applies the same floor clearance, so
 * sampled points match where Update would hold the agent.
 */
using Pathfinding;
using UnityEngine;
using Drawing;
using Unity.Mathematics;
using ImGuiNET;

namespace Garrato.AI
{
    [CreateAssetMenu(menuName = "Garrato/AI/Navigator/Simple Fly")]
    public class SimpleFlyNavigator : Navigator
    {
        public float keepDistance = 1f;
        public float speedMultiplier;
        public float maxRotationSpeed;
        public bool enableFloor = true;
        public LayerMask floorLayer;
        public float minHeightFromFloor;

        public bool enableCollision = true;
        public LayerMask collisionLayer;

        Vector3 target;
        float baseSpeed;
        bool hasTarget = false;
        /// <summary>
        /// Starts true and is cleared by Init, so movement needs Init before Update.
        /// </summary>
        bool isStopped = true;
        Vector3 steering = Vector3.zero;
        Vector3 velocity = Vector3.zero;

        public override void Init(INavigatorOwner owner, GameObject gameObject)
        {
            base.Init(owner, gameObject);
            isStopped = false;
        }

        public override bool IsStopped
        {
            get => isStopped;
            set => isStopped = value;
        }
        /// <summary>
        /// Zero until a destination has been set.
        /// </summary>
        public override float RemainingDistance => hasTarget ? Vector3.Distance(gameObject.transform.position, target) : 0;
        public override Vector3 Destination => target;
        public override bool IsGrounded => false;
        public override float Speed
        {
            get => baseSpeed;
            set => baseSpeed = value;
        }
        public override bool CanNavigate => true;
        public override void Update()
        {
            // dont do anything if no target
            if (!hasTarget || isStopped)
                return;

            // move towards to target position smoothly
            var pos = Transform.position;

            // The ray only reaches minHeightFromFloor down, so a floor farther below leaves height
            // untouched. A closer floor pushes the agent up toward minHeightFromFloor + 0.1 above
            // the hit point.
            if (enableFloor && Physics.Raycast(pos, Vector3.down, out var hit, minHeightFromFloor, floorLayer.value))
            {
                pos = Vector3.MoveTowards(pos, hit.point + new Vector3(0, minHeightFromFloor + 0.1f, 0), speedMultiplier * Speed * Time.deltaTime);
            }

            // Continuing from pos keeps the floor lift computed above.
            if (Vector3.Distance(target, Transform.position) > keepDistance)
                pos = Vector3.MoveTowards(pos, target, speedMultiplier * Speed * Time.deltaTime);

            Transform.position = pos;

            // rotate towards velocity
            if (velocity != Vector3.zero && UpdateRotation)
            {
                // Turns at most maxRotationSpeed degrees per second toward the velocity direction,
                // keeping world up as up.
                var look = Quaternion.LookRotation(velocity, Vector3.up);
                Transform.rotation = Quaternion.RotateTowards(Transform.rotation, look, maxRotationSpeed * Time.deltaTime);
            }
        }
        public override void Teleport(Vector3 position)
        {
            Transform.position = position;
        }
        public override bool SamplePosition(Vector3 position, float maxPosition, out NavigatorHit hit)
        {
            hit = new();
            if (enableCollision)
            {
                // The direction runs from this object toward the requested position.
                var ray = new Ray(Transform.position, position - Transform.position);
                // Worked case: a target 10 away blocked at 7 leaves a gap of 3, so maxPosition 5
                // returns the hit point, while maxPosition 2 rejects. Any negative maxPosition,
                // such as -1, rejects every blocked segment because the gap is never below zero.
                if (Physics.Raycast(ray.origin, ray.direction, out var h, Vector3.Distance(Transform.position, position), collisionLayer.value))
                {
                    if (maxPosition == 0)
                        return false;
                    // A hit that falls short of the requested position by more than maxPosition
                    // rejects the sample; a nearer one is returned as the sample point.
                    if (Vector3.Distance(Transform.position, position) - h.distance > maxPosition)
                        return false;
                    hit.position = h.point;
                    hit.distance = h.distance;
                    return true;
                }
            }

            // Without a blocking hit the sample always succeeds. It returns the requested point,
            // or that point lifted to minHeightFromFloor + 0.1 above a floor found within
            // minHeightFromFloor below it.
            if (enableFloor && Physics.Raycast(position, Vector3.down, out var hit2, minHeightFromFloor, floorLayer.value))
                position = hit2.point + new Vector3(0, minHeightFromFloor + 0.1f, 0);

            hit.position = position;
            hit.distance = Vector3.Distance(Transform.position, position);

            return true;
        }
        public override void SetDestination(Vector3 destination)
        {
            // Setting a destination leaves IsStopped as it was, so a stopped navigator keeps the
            // new target but does not move toward it.
            hasTarget = true;
            target = destination;
        }

        public override void DrawRuntimeGizmos()
        {
            Draw.WireSphere((float3)target, 0.1f, Color.green);
            Draw.Line(Transform.position, target, Color.green);
        }

        public override void DrawDearDebugger()
        {
            ImGui.Text("Speed: " + Speed);
            ImGui.Text("Remaining Distance: " + RemainingDistance);
        }


    }
}
