/*
 * Flow node with a boolean output that reports whether the tutorial message with the given id has
 * been seen. TutorialInfoUI is asked each time the output is read.
 */
using Garrato.Nodes;
using Garrato.UI;
using FlowCanvas;
using ParadoxNotion.Design;
using UnityEngine;

namespace Garrato.Questing.Nodes
{
    [Category("Quest")]
    [Name("Has Seen Tutorial Message")]
    [ContextDefinedInputs(typeof(Flow))]
    [ContextDefinedOutputs(typeof(bool))]
    public class HasSeenTutorialNode : RaltadexFlowNode
    {
        public string id;

        protected override void RegisterPorts()
        {
            AddValueOutput("Has Seen", HasSeen);
        }

        private bool HasSeen()
        {
            return TutorialInfoUI.HasSeenTutorial(id);
        }

    }

}
