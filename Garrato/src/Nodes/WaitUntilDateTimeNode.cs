/*
 * A flow node that moves the game date forward to a float date input and continues immediately.
 */
using FlowCanvas;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;
using Garrato.Utility;
using static Garrato.Quest.QuestTaskContainer;
using ParadoxNotion.Design;

namespace Garrato.Nodes
{
    [Category("Character")]
    [Name("Wait Until DateTime")]
    public class WaitUntilDateTimeNode : RaltadexFlowNode
    {
        private FlowOutput output;

        private ValueInput<float> waitDateTime;
        protected override void RegisterPorts()
        {
            AddFlowInput("In", In);
            output = AddFlowOutput("Out");

            waitDateTime = AddValueInput<float>("DateTime", "dateTime");
        }
        private void In(Flow flow)
        {
            float time = waitDateTime.value;
            // A target earlier than the current date logs an error and leaves the date unchanged,
            // but Out still fires. An equal date passes this test and is set.
            if(time< (float)TimeManager.Instance.currentDate)
            {
                Debug.LogError("Cannot set date to before current date");
                output.Call(flow);
                return;
            }

            TimeManager.Instance.SetDate(new WorldDate(time));
            output.Call(flow);
        }
    }
}
