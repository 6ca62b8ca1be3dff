/*
 * Fires "On Trigger" when a DateEvent reports its world date is due. A coroutine started with the
 * graph checks the date once per second, and it is stopped when the graph stops. Trigger stores
 * the current world date as lastTriggerTime, and that value is passed back into each later
 * UpdateEvent call.
 */
using FlowCanvas;
using ParadoxNotion.Design;
using UnityEngine;
using Garrato.Utility;

namespace Garrato.Nodes
{
    [Category("Quest"), Name("Event At Time"), ExecutionPriority(1)]
    [ContextDefinedOutputs(typeof(Flow))]
    [Color("ff5c5c")]
    public class EventAtTimeNode : RaltadexFlowNode
    {
        public WorldDate date = new WorldDate();
        public WorldDate repeatEvery = new WorldDate();

        private DateEvent dateEvent;
        private Coroutine coroutine;

        private FlowOutput onTriggerFlow;

        private WorldDate lastTriggerTime;

        protected override void RegisterPorts()
        {
            this.onTriggerFlow = base.AddFlowOutput("On Trigger", "");
        }

        public override void OnGraphStarted()
        {
            // The DateEvent receives Trigger as its callback, along with the start date and the
            // repeat interval.
            dateEvent = new DateEvent(date, repeatEvery, Trigger);
            coroutine = CoroutineManager.RunExternalCoroutine(TimerCheck());
            base.OnGraphStarted();
        }

        public override void OnGraphStoped()
        {
            CoroutineManager.StopACoroutine(coroutine);
        }

        private void Trigger()
        {
            onTriggerFlow.Call(new Flow());
            // The date is recorded after the flow call. Until the first trigger, lastTriggerTime
            // is still null.
            lastTriggerTime = new WorldDate(TimeManager.Instance.currentDate);
        }

        private System.Collections.IEnumerator TimerCheck()
        {
            while (true)
            {
                // Once UpdateEvent returns true, the loop ends and no more checks run until the
                // graph starts again.
                if (dateEvent.UpdateEvent(lastTriggerTime, TimeManager.Instance.currentDate))
                    yield break;

                // Waits one second of Unity scaled time between checks.
                yield return new WaitForSeconds(1);
            }
        }


    }
}
