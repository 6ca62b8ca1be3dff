/*
 * Outputs the faction's bounty on the target character as an int, computed when Value is read. It
 * resolves a CharacterBase, passes its Record to the faction, and returns 0 when that character or
 * the faction is missing.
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
    public class GetBountyNode : RaltadexFlowNode
    {
        public CharacterGraphRef targetCharacter = new CharacterGraphRef();
        public Faction faction;

        protected override void RegisterPorts()
        {
            targetCharacter.RegisterRecordPort("targetCharacter", this, "Target Character");

            AddValueOutput<int>("Value", "", GetBounty);
        }

        int GetBounty()
        {
            CharacterBase character = targetCharacter.GetCharacter(this);

            if (character != null && faction != null)
                return faction.GetBounty(character.Record);

            return 0;
        }
    }
}
