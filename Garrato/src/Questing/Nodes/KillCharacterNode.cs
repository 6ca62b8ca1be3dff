/*
 * When executed, resolves a target character and kills it through its stats, recording a killer in
 * the damage context only when applyKiller is set.
 */
using FlowCanvas;
using Garrato.Nodes;
using ParadoxNotion.Design;

namespace Garrato.Questing.Nodes
{
	[Category("Quest")]
	[ContextDefinedOutputs(typeof(Flow))]
	[ExecutionPriority(1)]
	public class KillCharacterNode : SimpleRaltadexFlowNode
	{
		public CharacterGraphRef target = new CharacterGraphRef();
		public CharacterGraphRef killer = new CharacterGraphRef();
		public bool applyKiller;
		protected override void Execute()
		{
			CharacterBase character = target.GetCharacter(this);
			if (character != null)
			{
				// With applyKiller off, the context carries a null attacker even if a killer
				// reference is set.
				CharacterBase attacker = applyKiller ? killer.GetCharacter(this) : null;
				DamageContext context = new DamageContext
				{
					victim = character,
					attacker = attacker
				};
				character.Stats.Kill(context, false);
			}
		}
	}
}
