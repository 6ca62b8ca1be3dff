/*
 * Drives an agent away from a target Transform until it is at least fledDistance from it.
 * OnExecute only settles the cases that need no movement: no target fails, and already being far
 * enough succeeds. Otherwise OnUpdate re-aims every tick at a point on the line from the target
 * through the agent and hands that point to the agent's navigator, while OnPause and OnStop halt
 * the navigator. The agent must implement INavigatorOwner, because every navigator call goes
 * through Owner.
 */
using ParadoxNotion.Design;
using NodeCanvas.Framework;
using UnityEngine;

namespace Garrato.AI.Nodes
{
    [Category("AI")]
    [Description("Flees away from the target")]
    public class FleeAction : ActionTask<Component>
    {
        [RequiredField]
        public BBParameter<Transform> target;
        public BBParameter<float> fledDistance = new() { value = 10 };
        public BBParameter<float> lookAhead = new() { value = 2 };
        public bool requireSamplePosition = false;
        [ShowIf("requireSamplePosition", 1)]
        public float maxSampleDistance = -1;

        INavigatorOwner Owner => agent as INavigatorOwner;
        protected override string info => $"Flee from {target}";

        protected override void OnExecute()
        {
            if (target.value == null)
            {
                EndAction(false);
                return;
            }

            if ((agent.transform.position - target.value.transform.position).magnitude >= fledDistance.value)
            {
                EndAction(true);
                return;
            }

        }

        protected override void OnUpdate()
        {
            if (target.value == null)
            {
                EndAction(false);
                return;
            }

            var t = target.value.transform.position;
            if ((agent.transform.position - t).magnitude >= fledDistance.value)
            {
                EndAction(true);
                return;
            }

            // The point lies fledDistance + lookAhead beyond the target along the target-to-agent
            // direction. For example, a target at the origin and an agent at (3,0,0) with
            // fledDistance 10 and lookAhead 2 gives (12,0,0). If the agent sits exactly on the
            // target, the direction normalizes to zero and the point is the target itself.
            var fledPos = t + (agent.transform.position - t).normalized * (fledDistance.value + lookAhead.value);

            if (requireSamplePosition)
            {
                // When sampling is required, a failed sample ends the action as failed rather than
                // steering toward a point the navigator rejected.
                if (!Owner.Navigator.SamplePosition(fledPos, maxSampleDistance, out var hit))
                {
                    EndAction(false);
                    return;
                }

                Owner.Navigator.SetDestination(hit.position);
            }
            else
            {
                Owner.Navigator.SetDestination(fledPos);
            }
        }

        protected override void OnPause()
        {
            OnStop();
        }

        protected override void OnStop()
        {
            // Both pause and stop come here, so an interrupted flee leaves the navigator halted
            // with its last destination.
            Owner.Navigator.IsStopped = true;
        }
    }
}
