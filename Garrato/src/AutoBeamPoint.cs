/*
 * A beam point that picks its own target. Each frame it looks through every AutoBeamPoint in a
 * shared static list and keeps the nearest one whose id is in its connectToIds list and which lies
 * within maxDistance. It connects to that point through BeamPoint.ConnectTo, or disconnects when
 * none qualifies. Awake fills the list and OnDestroy prunes it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    [ScanClassForReload()]
    public class AutoBeamPoint : BeamPoint, IOwnable
    {
        private enum AutoOwnType
        {
            AttachToEither,
            AttachToEnemy,
            AttachToNotOwner,
            AttachToOwnerOnly
        }

        [ClearOnReload]
        private static List<AutoBeamPoint> instances;

        [SerializeField]
        private string id;

        [SerializeField]
        private List<string> connectToIds;

        /// <summary>
        /// -1 means no distance limit; otherwise candidates at or beyond this distance are skipped.
        /// </summary>
        [SerializeField]
        private float maxDistance = -1;

        /// <summary>
        /// -1 means unlimited; otherwise Update stops searching once connectionCounts reaches this
        /// value.
        /// </summary>
        [SerializeField]
        private int maxConnectionChanges = -1;

        [SerializeField]
        private AutoOwnType ownershipInteraction;

        private OwnedObject ownedObject = new OwnedObject();

        /// <summary>
        /// Goes up on every search that leaves the point tracking the chosen candidate, including
        /// searches where it was already tracking it.
        /// </summary>
        private int connectionCounts = 0;

        OwnedObject IOwnable.OwnedObject { get => ownedObject; }

        protected override void Awake()
        {
            if (instances == null)
            {
                instances = new List<AutoBeamPoint>();
            }

            // Contains guards against listing the same point twice.
            if (!instances.Contains(this))
            {
                instances.Add(this);
            }

            base.Awake();
        }

        protected void OnDestroy()
        {
            if (instances.Contains(this))
            {
                instances.Remove(this);
            }
        }

        private void ConnectToClosest()
        {
            AutoBeamPoint bestCandidate = null;
            float closestDistance = -1;
            foreach (var instance in instances)
            {
                // Skips destroyed entries, this point itself, and any point whose beam already
                // targets this one.
                if (instance == null || instance == this || instance.trackingTransform == transform)
                {
                    continue;
                }

                float distance = Vector3.Distance(instance.transform.position, transform.position);

                if (maxDistance != -1 && distance >= maxDistance)
                {
                    continue;
                }

                // A closestDistance of -1 marks that no candidate is chosen yet; on a tie, the
                // earlier candidate is kept.
                if (closestDistance != -1 && closestDistance <= distance)
                {
                    continue;
                }

                if (!connectToIds.Contains(instance.id))
                {
                    continue;
                }

                bestCandidate = instance;
                closestDistance = distance;
            }

            // When no candidate qualifies, null is passed, which disconnects.
            ConnectTo(bestCandidate?.transform);
            if (trackingTransform != null)
            {
                if (trackingTransform == bestCandidate?.transform)
                {
                    connectionCounts++;
                }
            }
        }

        protected override void Update()
        {
            if (maxConnectionChanges == -1 || maxConnectionChanges > connectionCounts)
            {
                ConnectToClosest();
            }
            base.Update();
        }
    }
}
