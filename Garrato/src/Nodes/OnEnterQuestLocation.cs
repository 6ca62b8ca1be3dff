/*
 * Event node that fires its On Enter, On Leave and On Discover outputs when a chosen character
 * enters, leaves or discovers a LocationQuestObject. On graph start it registers three callbacks
 * with the location for the character's record reference, and on graph stop it removes the same
 * callbacks. A change on the character port calls Refresh, which stops and then restarts tracking.
 * The node also exposes the character's current position.
 */
using Garrato.Questing;
using FlowCanvas;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace Garrato.Nodes
{
    [Name("On Enter or Leave Quest Location")]
    [Category("Quest")]
    [Color("ff5c5c")]
    [ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class OnEnterQuestLocation : RaltadexFlowNode
    {
        [QuestObjectFilter(typeof(LocationQuestObject))]
        public QuestObjectGraphRef locationObject = new QuestObjectGraphRef();
        public CharacterGraphRef character = new CharacterGraphRef();

        private FlowOutput onEnter;
        private FlowOutput onLeave;
        private FlowOutput onDiscover;

        public override void OnGraphStarted()
        {
            LocationQuestObject location = locationObject.GetObject<LocationQuestObject>(this);

            // Tracking is skipped silently when the location or the character record does not
            // resolve, and in that case none of the three outputs fire.
            if (location == null || character.GetRecord(this) == null)
                return;

            location.StartTracking(character.GetRecordReference(this), OnEnter, OnLeave, OnDiscover);
        }

        public override void OnGraphStoped()
        {
            LocationQuestObject location = locationObject.GetObject<LocationQuestObject>(this);

            if (location == null || character.GetRecord(this) == null)
                return;

            location.StopTracking(character.GetRecordReference(this), OnEnter, OnLeave, OnDiscover);
        }

        private void Refresh(Flow flow)
        {
            // Stopping first removes the existing registration, so restarting does not leave the
            // same callbacks registered twice.
            OnGraphStoped();
            OnGraphStarted();
        }

        protected override void RegisterPorts()
        {
            onEnter = AddFlowOutput("On Enter");
            onLeave = AddFlowOutput("On Leave");
            onDiscover = AddFlowOutput("On Discover");

            character.RegisterRecordPort("character", this, "Character", Refresh);

            // Falls back to Vector3.zero when no spawned character is found.
            AddValueOutput("Character Location", () => character.GetCharacter(this)?.transform.position ?? Vector3.zero);
        }

        private void OnEnter()
        {
            // Each location callback starts a new Flow, so no data from the location is carried
            // into the output.
            onEnter.Call(new Flow());
        }

        private void OnLeave()
        {
            onLeave.Call(new Flow());
        }

        private void OnDiscover()
        {
            onDiscover.Call(new Flow());
        }
    }
}
