/*
 * Reads how the reference character regards the target: Value is the reference's bounty on the
 * target and Last Refusal Time its last refusal time toward the target. Each port resolves both
 * characters afresh on every read, so the two outputs need not come from the same lookup.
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
    public class GetBountyTowardsNode : RaltadexFlowNode
    {
        public CharacterGraphRef targetCharacter = new CharacterGraphRef();
        public CharacterGraphRef referenceCharacter = new CharacterGraphRef();

        protected override void RegisterPorts()
        {
            targetCharacter.RegisterRecordPort("targetCharacter", this, "Target Character");
            referenceCharacter.RegisterRecordPort("referenceCharacter", this, "Reference Character");

            AddValueOutput<int>("Value", "", GetBounty);
            AddValueOutput<double>("Last Refusal Time", "", GetLastRefusalTime);
        }

        int GetBounty()
        {
            CharacterBase targetChar = targetCharacter.GetCharacter(this);
            CharacterBase refChar = referenceCharacter.GetCharacter(this);

            if (targetChar != null && refChar != null)
                return refChar.Relationships.GetBounty(targetChar);

            // Zero stands for no bounty when either character is unresolved.
            return 0;
        }

        double GetLastRefusalTime()
        {
            CharacterBase targetChar = targetCharacter.GetCharacter(this);
            CharacterBase refChar = referenceCharacter.GetCharacter(this);

            if (targetChar != null && refChar != null)
                return refChar.Relationships.GetLastRefusalTime(targetChar);

            // -1 is returned when either character is unresolved, unlike the 0 of the bounty port.
            return -1;
        }
    }
}
