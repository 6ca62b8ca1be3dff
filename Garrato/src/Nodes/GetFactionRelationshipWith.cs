/*
 * Outputs, as a float read on demand, the faction's inter-character relationship value for the
 * target character's record, the same value FactionRelationshipCheck compares.
 */
using FlowCanvas;
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;

namespace Garrato.Nodes
{
    [Category("Character")]
    [ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class GetFactionRelationshipWith : RaltadexFlowNode
    {
        public CharacterGraphRef targetCharacter = new CharacterGraphRef();
        public Faction faction;

        protected override void RegisterPorts()
        {
            targetCharacter.RegisterRecordPort("targetCharacter", this, "Target Character");

            AddValueOutput<float>("Value", "", GetRelationship);
        }

        float GetRelationship()
        {
            Garrato.RecordSystem.CharacterRecord record = targetCharacter.GetRecord(this);

            if (record != null && faction != null)
                return faction.GetInterCharacterRelationship(record);

            // A missing record or unassigned faction gives 0, which reads the same as a genuine
            // zero relationship.
            return 0;
        }
    }
}
