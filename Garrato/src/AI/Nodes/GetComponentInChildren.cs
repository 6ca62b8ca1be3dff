/*
 * Action that looks up a T on the agent's Transform or its descendants, stores the result in
 * saveAs, and succeeds only when one was found.
 */
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;
using UnityEngine;

namespace Garrato.AI.Nodes
{
    [Category("GameObject")]
    public class GetComponentInChildren<T> : ActionTask<Transform> where T : Component
    {
        [BlackboardOnly]
        public BBParameter<T> saveAs;

        protected override string info
        {
            get { return string.Format("Get {0} as {1}", typeof(T).Name, saveAs.ToString()); }
        }

        protected override void OnExecute()
        {
            var c = agent.GetComponentInChildren<T>();
            // Assigned even when null, so a miss clears the blackboard value.
            saveAs.value = c;
            EndAction(c != null);
        }
    }
}
