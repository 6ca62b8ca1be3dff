/*
 * Fires flow outputs when a target character sheathes or unsheathes a hand item, passing the item
 * through the shared ItemFilter when filtering is enabled. Handlers are attached and detached
 * through the TargetCharacterNode register and unregister overrides. The last passing item is kept
 * for the Item output.
 */
using FlowCanvas;
using Garrato.Nodes;
using Garrato.Item;
using ParadoxNotion.Design;

namespace Garrato.Questing.Nodes
{
	[Category("Quest")]
	[ContextDefinedOutputs(typeof(Flow))]
	[ExecutionPriority(1)]
	[Name("On Sheath Item", 0)]
	[Color("ff5c5c")]
	public class OnSheathItemNode : TargetCharacterNode
	{
		public bool enableItemFilter;
		[ShowIf("enableItemFilter", 1)]
		public ItemFilter itemFilter;
		private FlowOutput onSheath;
		private FlowOutput onUnsheath;
		private BaseItem currentItem;
		protected override void RegisterPorts()
		{
			onSheath = AddFlowOutput("On Sheath", "");
			onUnsheath = AddFlowOutput("On Unsheath", "");
			AddValueOutput("Target", "target", () => character);
			AddValueOutput("Item", "item", () => currentItem);
		}

		void OnSheath(HandItem item)
		{
			if (!enableItemFilter || itemFilter.PassesFilter(item))
			{
				// The item is set before the call, so the Item output returns this item to nodes
				// run by the flow.
				currentItem = item;
				onSheath.Call(default(Flow));
			}
		}

		void OnUnsheath(HandItem item)
		{
			if (!enableItemFilter || itemFilter.PassesFilter(item))
			{
				currentItem = item;
				onUnsheath.Call(default(Flow));
			}
		}

		protected override void RegisterEvents(CharacterBase character)
		{
			character.OnSheathEvent += OnSheath;
			character.OnUnsheathEvent += OnUnsheath;
		}

		protected override void UnregisterEvents(CharacterBase character)
		{
			character.OnSheathEvent -= OnSheath;
			character.OnUnsheathEvent -= OnUnsheath;
		}
	}
}
