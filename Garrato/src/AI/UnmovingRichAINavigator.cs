/*
 * Navigator asset for agents that never move on their own (CanNavigate is false) and only consult
 * the A* graph once, in Init. When a positive disableOnStartDistance is set and the nearest graph
 * node is farther away than that, Init logs and optionally registers a quest marker above the
 * object, then leaves it where it is. Otherwise, with autoTeleportToSurface set, Init snaps the
 * object onto the ground near that node.
 */
using Garrato.Questing;
using Garrato.UI;
using Pathfinding;
using UnityEngine;

namespace Garrato.AI
{
    [CreateAssetMenu(menuName = "Garrato/AI/Navigator/Unmoving RichAI")]
    public class UnmovingRichAINavigator : Navigator
    {
        public float disableOnStartDistance = -1;
        public bool autoTeleportToSurface = false;

        public SceneMarkerData markerOnDisableOnStartDistance;
        public LayerMask groundLayerMask;

        SceneMarkerData markerInstance;

        public override void Teleport(Vector3 position)
        {
            Transform.position = position;
        }

        void MoveToSurface(Vector3 point)
        {
            // The ray starts 0.15 above the point and runs 0.45 down, so it finds ground from 0.15
            // above to 0.30 below. In either branch the object ends 0.05 above the chosen spot.
            if (Physics.Raycast(point + Vector3.up * 0.15f, Vector3.down, out var hit, 0.45f, groundLayerMask, QueryTriggerInteraction.Ignore))
                Transform.position = hit.point + new Vector3(0, 0.05f, 0);
            else
                Transform.position = point + new Vector3(0, 0.05f, 0);

            DebugExtension.DebugWireSphere(Transform.position, 0.5f, 20000, true);
        }

        public override void Init(INavigatorOwner owner, GameObject gameObject)
        {
            // Sets owner and gameObject directly rather than through base.Init.
            this.owner = owner;
            this.gameObject = gameObject;

            // The default disableOnStartDistance of -1 skips the whole graph check, including the
            // surface snap.
            if (AstarPath.active != null && disableOnStartDistance > 0)
            {
                var nearestNode = AstarPath.active.GetNearest(gameObject.transform.position, NNConstraint.Default);
                if (Vector3.Distance(gameObject.transform.position, nearestNode.position) > disableOnStartDistance)
                {
                    Debug.Log("RichAINavigator too far from navmesh, disabling");

                    if (markerOnDisableOnStartDistance != null)
                    {
                        markerInstance = markerOnDisableOnStartDistance.CreateMarkerInstance();
                        // The marker follows the object's Transform, offset upward by the owner's
                        // collider height plus 0.25.
                        markerInstance.SetTarget(gameObject.transform, WorldManager.instance.currentMap.id, new Vector3(0, owner.ColliderHeight + 0.25f, 0));
                        QuestManager.Instance.AddMarker(markerInstance);
                    }

                    return;
                }

                if (autoTeleportToSurface)
                {
                    MoveToSurface(nearestNode.position);
                }
            }
        }

        public override bool CanNavigate => false;
    }
}
