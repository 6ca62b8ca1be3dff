/*
 * Fires "On Spawn" and "On Despawn" for the referenced character record. It subscribes to the
 * record's events when the graph starts and unsubscribes when it stops. Refresh subscribes again
 * when the record port changes. The character output is resolved fresh on each read and is not
 * stored from the event.
 */
using Garrato.Questing;
using Garrato.RecordSystem;
using FlowCanvas;
using ParadoxNotion.Design;

namespace Garrato.Nodes
{
    [Category("Quest"), Name("On Character Spawn"), ExecutionPriority(1)]
    [ContextDefinedOutputs(typeof(Flow))]
    [Color("ff5c5c")]
    public class OnCharacterSpawn : RaltadexFlowNode
    {
        public CharacterGraphRef character = new CharacterGraphRef();

        private FlowOutput onDespawn;
        private FlowOutput onSpawn;
        private ValueOutput<CharacterBase> outputCharacter;

        public override void OnGraphStarted()
        {
            // If no record resolves, nothing is subscribed and neither flow output ever fires.
            CharacterRecord record = this.character.GetRecord(this);

            if (record != null)
            {
                record.OnSpawn += OnSpawn;
                record.OnDespawn += OnDespawn;
            }

            base.OnGraphStarted();
        }

        public override void OnGraphStoped()
        {
            CharacterRecord record = this.character.GetRecord(this);

            if (record != null)
            {
                record.OnSpawn -= OnSpawn;
                record.OnDespawn -= OnDespawn;
            }

            base.OnGraphStoped();
        }

        private void Refresh(Flow flow)
        {
            // Stopping first removes the handlers, so starting does not add a second copy to the
            // same record.
            OnGraphStoped();
            OnGraphStarted();
        }

        private void OnDespawn()
        {
            onDespawn.Call(new Flow());
        }

        private void OnSpawn()
        {
            onSpawn.Call(new Flow());
        }


        protected override void RegisterPorts()
        {
            character.RegisterRecordPort("character", this, "Character", Refresh);

            onSpawn = base.AddFlowOutput("On Spawn", "");
            onDespawn = base.AddFlowOutput("On Despawn", "");

            outputCharacter = base.AddValueOutput("Character", GetCharacter, "");
        }

        private CharacterBase GetCharacter()
        {
            // This is resolved through the reference on every read, not captured when a spawn or
            // despawn happens.
            return character.GetCharacter(this);
        }
    }
}
