using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace Garrato.AI.Nodes
{
    [Category("AI")]
    [Name("Go To (Navigation)")]
    public class NavigationGoToAction : ActionTask<Component>
    {
        public BBParameter<Vector3> position = new();

        public bool waitUntilReached = false;

        [ShowIf("waitUntilReached", 1)]
        public float detectionDistance = 0f;

        public bool requireSamplePath = false;

        [ShowIf("requireSamplePath", 1)]
        public bool allowPartialPath = false;

        public bool requireSamplePosition = false;

        public float minSampleDistance = -1f;

        public float maxSampleDistance = -1f;

        /// <summary>
        /// The agent must implement INavigatorOwner, otherwise Owner is null and every navigator
        /// call throws.
        /// </summary>
        INavigatorOwner Owner => agent as INavigatorOwner;

        bool pathPending;

        protected override void OnExecute()
        {
            // Sample path in background
            if (requireSamplePath)
            {
                // The path result arrives later in OnPathComplete, which sets the destination
                // and ends the action when not waiting.
                pathPending = true;
                Owner.Navigator.SamplePathAsync(position.value, maxSampleDistance, OnPathComplete, allowPartialPath);
                return;
            }
            else if (requireSamplePosition)
            {
                if (!Owner.Navigator.SamplePosition(position.value, minSampleDistance, maxSampleDistance, out var hit))
                {
                    EndAction(false);
                    return;
                }

                Owner.Navigator.SetDestination(hit.position);
            }
            // directly set destination
            else
            {
                Owner.Navigator.SetDestination(position.value);
            }

            // With waitUntilReached set, the action stays running and OnUpdate ends it.
            if (!waitUntilReached)
                EndAction(true);
        }

        void OnPathComplete(bool success, NavigatorHit hit)
        {
            pathPending = false;
            if (!success)
            {
                EndAction(false);
                return;
            }
            Owner.Navigator.SetDestination(hit.position);

            if (!waitUntilReached)
                EndAction(true);
        }

        /// <summary>
        /// This compares against the navigator's current destination, not the requested position.
        /// While an async path is pending, the check waits for the new destination.
        /// </summary>
        protected override void OnUpdate()
        {
            if (pathPending)
                return;

            if (Vector3.Distance(agent.transform.position, Owner.Navigator.Destination) <= detectionDistance)
            {
                EndAction(true);
            }
        }
    }
}
