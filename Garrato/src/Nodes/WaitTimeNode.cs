/*
 * A flow node that advances the game clock by the Time input and continues at once, without
 * waiting.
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
    [Name("Wait Time")]
    public class WaitTimeNode : RaltadexFlowNode
    {
        private FlowOutput output;

        private ValueInput<float> waitTime;
        protected override void RegisterPorts()
        {
            AddFlowInput("In", In);
            output = AddFlowOutput("Out");

            waitTime = AddValueInput<float>("Time", "time");
        }
        private void In(Flow flow)
        {
            // For example, a current time of 10 and a Time of 5 set the clock to 15 before Out
            // fires.
            float time = TimeManager.Instance.GetTime() + waitTime.value;
            TimeManager.Instance.SetTime(time);
            output.Call(flow);
        }
    }
}
