/*
 * An event node that subscribes to the referenced character record's OnCharacterDeath when the
 * graph starts and unsubscribes when it stops. Each death stores the dead character and the damage
 * context and then fires "On Death". The value outputs read those stored values. When the record
 * port changes, Refresh subscribes again.
 */
using Garrato.Questing;
using Garrato.RecordSystem;
using FlowCanvas;
using ParadoxNotion.Design;

namespace Garrato.Nodes
{
    [Category("Quest"), Name("On Character Death"), ExecutionPriority(1)]
    [ContextDefinedOutputs(typeof(Flow))]
    [Color("ff5c5c")]
    public class OnCharacterDeath : RaltadexFlowNode
    {
        public CharacterGraphRef character = new CharacterGraphRef();

        private FlowOutput output;

        private CharacterBase currentTarget;
        private DamageContext currentContext;

        public override void OnGraphStarted()
        {
            // If no record resolves, no handler is attached and the node never fires.
            CharacterRecord record = this.character.GetRecord(this);

            if (record != null)
            {
                record.OnCharacterDeath += OnDeath;
            }

            base.OnGraphStarted();
        }

        public override void OnGraphStoped()
        {
            CharacterRecord record = this.character.GetRecord(this);

            if (record != null)
            {
                record.OnCharacterDeath -= OnDeath;
            }

            base.OnGraphStoped();
        }

        private void OnDeath(CharacterBase character, DamageContext context)
        {
            // The values are stored before the flow is called, so nodes downstream read this
            // death's character and context.
            currentTarget = character;
            currentContext = context;
            output.Call(new Flow());
        }

        protected override void RegisterPorts()
        {
            character.RegisterRecordPort("character", this, "Character", Refresh);

            output = base.AddFlowOutput("On Death", "");

            AddValueOutput<CharacterBase>("Character", () => currentTarget);
            // The killer is read from the attacker of the last stored context.
            AddValueOutput<CharacterBase>("Killer", () => currentContext.attacker);
            AddValueOutput<DamageContext>("Context", () => currentContext);
        }

        private void Refresh(Flow flow)
        {
            // Stopping before starting keeps the handler from being attached twice to the same
            // record.
            OnGraphStoped();
            OnGraphStarted();
        }
    }
}
