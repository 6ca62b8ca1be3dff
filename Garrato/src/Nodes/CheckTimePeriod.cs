/*
 * Value node reporting whether the referenced time-period quest object is currently within its
 * period.
 */
using ParadoxNotion;
using ParadoxNotion.Design;
using FlowCanvas;
using UnityEngine;

using Garrato.Questing;

namespace Garrato.Nodes { 
    [Category("Quest")]
    [ExecutionPriority(1)]
    public class CheckTimePeriod : RaltadexFlowNode
    {


        [QuestObjectFilter(typeof(TimePeriodQuestObject))]
        public QuestObjectGraphRef timePeriodRef = new QuestObjectGraphRef();

        protected override void RegisterPorts () 
        {
            AddValueOutput<bool>("Passes", ()=> { return PassesCheck();});
        }
        private bool PassesCheck()
        {

            // An unresolved reference gives false.
            return timePeriodRef.GetObject<TimePeriodQuestObject>(this)?.IsInTimePeriod() ?? false;

        }

    }
}
