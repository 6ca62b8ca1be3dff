// Stand-in for Unity's physics messages: OnTriggerEnter/Stay/Exit from the live colliders' overlaps each fixed step.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// After each fixed step's simulation, a trigger and another collider overlap as a pair when one
    /// of the two is moved by a Rigidbody (on its object or a parent) or is a CharacterController;
    /// layers that ignore each other and ignored pairs never do. A new pair sends OnTriggerEnter, a
    /// kept one OnTriggerStay, a parted one OnTriggerExit (none when a collider went away, as in
    /// Unity), each to both sides with the other collider, disabled scripts included.
    /// </summary>
    internal static class PhysicsMessages
    {
        static HashSet<(Collider, Collider)> s_Pairs = new HashSet<(Collider, Collider)>();

        static PhysicsMessages() { StandIn.PlayerLoop.OnReset += () => s_Pairs.Clear(); }

        static bool Moving(Collider c) => c.attachedRigidbody != null || c is CharacterController;

        internal static void SendTriggers()
        {
            if (!Physics.autoSimulation) return;
            var live = new List<Collider>();
            var shapes = new List<PhysicsShape>();
            foreach (Collider c in Physics.LiveColliders())
                if (!(c is CharacterController cc) || cc.detectCollisions) { live.Add(c); shapes.Add(c.GetShape()); }
            var pairs = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < live.Count; i++)
            {
                Collider trigger = live[i];
                if (!trigger.isTrigger) continue;
                for (int j = 0; j < live.Count; j++)
                {
                    Collider other = live[j];
                    // Two triggers make one pair, taken from the first of them.
                    if (i == j || other.isTrigger && j < i || !Moving(trigger) && !Moving(other)) continue;
                    if (trigger.attachedRigidbody != null && trigger.attachedRigidbody == other.attachedRigidbody) continue;
                    if (Physics.GetIgnoreLayerCollision(trigger.gameObject.layer, other.gameObject.layer) || Physics.GetIgnoreCollision(trigger, other)) continue;
                    if (PhysicsShape.Overlaps(shapes[i], shapes[j])) pairs.Add((trigger, other));
                }
            }
            var before = s_Pairs;
            s_Pairs = pairs;
            foreach (var pair in pairs) Both(before.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter", pair);
            foreach (var pair in before)
                if (!pairs.Contains(pair) && pair.Item1 != null && pair.Item1.IsLive && pair.Item2 != null && pair.Item2.IsLive) Both("OnTriggerExit", pair);
        }

        static void Both(string message, (Collider, Collider) pair)
        {
            if (pair.Item1 == null || pair.Item2 == null) return;
            Send(message, pair.Item1, pair.Item2);
            if (pair.Item1 != null && pair.Item2 != null) Send(message, pair.Item2, pair.Item1);
        }

        /// <summary>Sends a physics message to the collider's object and to its Rigidbody's object when that is another.</summary>
        internal static void Send(string message, Collider to, object arg)
        {
            if (to == null) return;
            Rigidbody body = to.attachedRigidbody;
            GameObject bodyObject = body != null ? body.gameObject : null;
            Messages.Send(to.gameObject, message, arg);
            if (bodyObject != null && bodyObject != to.gameObject) Messages.Send(bodyObject, message, arg);
        }
    }
}
