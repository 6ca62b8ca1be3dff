/*
 * Flow node that points dialog focus at a location quest object rather than a character. It sends
 * a focus message with the location's position and radius and an optional camera snap, then
 * continues flow.
 */
using Garrato.Nodes;
using Garrato.Questing;
using Garrato.UI;
using FlowCanvas;
using ParadoxNotion.Design;

namespace Garrato.Dialog.Nodes
{
    [Category("Dialog"), Name("Override Dialog Focus Location"), ContextDefinedInputs(typeof(Flow)), ContextDefinedOutputs(typeof(Flow)), ExecutionPriority(1)]
    public class OverrideDialogFocusLocationNode : DialogFlowNode
    {
        [QuestObjectFilter(typeof(LocationQuestObject))]
        public QuestObjectGraphRef targetLocation = new QuestObjectGraphRef();
        public bool snapCamera;

        private FlowOutput output;

        /// <summary>
        /// The editor label falls back to "MISSING LOCATION" when the reference does not resolve.
        /// </summary>
        public override string SimpleLabel => targetLocation.GetObject<LocationQuestObject>(this)?.objectName ?? "MISSING LOCATION";

        protected override void RegisterPorts()
        {
            AddFlowInput("In", Begin);
            output = AddFlowOutput("Out");
        }

        private void Begin(Flow f)
        {
            LocationQuestObject location = targetLocation.GetObject<LocationQuestObject>(this);

            // An unresolved location sends no message, yet flow still continues to Out.
            if (location != null)
            {
                MessagingSystem.SendLegacyMessage(new DialogFocuser.SetDialogFocusMessage
                {
                    target = new DialogFocuser.DialogFocusTarget(location.locationPosition, location.radius),
                    snap = snapCamera,
                });
            }

            output.Call(f);
        }
    }
}
