/*
 * Exposes a bool output telling whether a faction's inter-character relationship value for the
 * target character's record passes a comparison against comparedValue, using the chosen compare
 * method and differenceThreshold. The check runs each time the Passes port is read.
 */
using FlowCanvas;
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;

namespace Garrato.Nodes
{
    [Category("Character")]
    [ContextDefinedOutputs(typeof(bool))]
    [ExecutionPriority(1)]
    public class FactionRelationshipCheck : RaltadexFlowNode
    {
        public CharacterGraphRef targetCharacter = new CharacterGraphRef();
        public Faction faction;
        public CompareMethod compareMethod;
        [SliderField(0f, 0.1f)]
        public float differenceThreshold = 0.05f;
        public BBParameter<float> comparedValue;

        protected override void RegisterPorts()
        {
            targetCharacter.RegisterRecordPort("targetCharacter", this, "Target Character");

            AddValueOutput<bool>("Passes", "", PassesCheck);
        }

        bool PassesCheck()
        {
            Garrato.RecordSystem.CharacterRecord record = targetCharacter.GetRecord(this);

            // An unresolved record or an unassigned faction makes the check fail rather than
            // compare against a default.
            if (record == null || faction == null)
                return false;

            return OperationTools.Compare(faction.GetInterCharacterRelationship(record), comparedValue.value, compareMethod, differenceThreshold);
        }
    }
}
