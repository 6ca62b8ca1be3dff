/*
 * Provides a reusable item filter and a quest node that fires when a target character equips or
 * unequips an item. ItemFilter first requires a whitelist match and then rejects any blacklist
 * match. Outside exact mode, an item also matches an entry that appears in its item-data parent
 * chain. The node hooks the character's equip events through the TargetCharacterNode register and
 * unregister overrides. When filtering is enabled, it runs each item through the filter and stores
 * the passing item for the Item output before calling the flow.
 */
using System;
using FlowCanvas;
using Garrato.Nodes;
using Garrato.Item;
using ParadoxNotion.Design;
using System.Collections.Generic;

namespace Garrato.Questing.Nodes
{
	[Serializable]
	public class ItemFilter
	{
		public List<ItemData> itemWhitelist = new List<ItemData>();
		public List<ItemData> itemBlacklist = new List<ItemData>();
		public bool exactMatch;

		public bool PassesFilter(BaseItem item)
		{
			// An empty whitelist admits every item, leaving only the blacklist to reject.
			bool passesWhitelist = itemWhitelist.Count == 0;
			foreach (ItemData id in itemWhitelist)
			{
				if (id == item.itemData)
				{
					passesWhitelist = true;
					break;
				}
				else if (!exactMatch && item.itemData.HasParentInChain(id))
				{
					passesWhitelist = true;
					break;
				}
			}
			if (!passesWhitelist)
				return false;
			// The blacklist takes precedence: an item admitted by the whitelist is still rejected
			// if it also matches a blacklist entry.
			foreach (ItemData id in itemBlacklist)
			{
				if (id == item.itemData)
				{
					return false;
				}
				else if (!exactMatch && item.itemData.HasParentInChain(id))
					return false;
			}
			return true;
		}
	}

	[Category("Quest")]
	[ContextDefinedOutputs(typeof(Flow))]
	[ExecutionPriority(1)]
	[Name("On Equip Item", 0)]
	[Color("ff5c5c")]
	public class OnEquipItemNode : TargetCharacterNode
	{
		public bool enableItemFilter;
		[ShowIf("enableItemFilter", 1)]
		public ItemFilter itemFilter;
		private FlowOutput onEquip;
		private FlowOutput onUnequip;
		private BaseItem currentItem;
		protected override void RegisterPorts()
		{
			onEquip = AddFlowOutput("On Equip", "");
			onUnequip = AddFlowOutput("On Unequip", "");
			AddValueOutput("Target", "target", () => character);
			AddValueOutput("Item", "item", () => currentItem);
		}

		void OnEquip(BaseItem item)
		{
			if (!enableItemFilter || itemFilter.PassesFilter(item))
			{
				// currentItem is set before the call, so downstream nodes reading the Item output
				// see this item.
				currentItem = item;
				onEquip.Call(default(Flow));
			}
		}

		void OnUnequip(BaseItem item)
		{
			if (!enableItemFilter || itemFilter.PassesFilter(item))
			{
				currentItem = item;
				onUnequip.Call(default(Flow));
			}
		}

		protected override void RegisterEvents(CharacterBase character)
		{
			character.OnEquip += OnEquip;
			character.OnUnEquip += OnUnequip;
		}

		protected override void UnregisterEvents(CharacterBase character)
		{
			character.OnEquip -= OnEquip;
			character.OnUnEquip -= OnUnequip;
		}
	}
}
