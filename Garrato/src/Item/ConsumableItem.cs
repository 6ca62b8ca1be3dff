/*
 * Implements single-use items that apply their status effects to the owner and then remove one
 * from the stack. This happens when the item is selected in the inventory or triggered from a
 * quickslot. Money value comes from the data, or is derived from the effects when the data gives
 * none, and hovering is forwarded to every effect.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using Garrato.UI;
using Cinemachine;

namespace Garrato.Item
{
	public class ConsumableItem : BaseItem, IQuickslotItem, IHoverItem, IStatusEffectTooltipItem
	{
		public new ConsumableItemData itemData
		{
			get
			{
				return (ConsumableItemData)m_itemData;
			}
			set
			{
				m_itemData = value;
			}
		}

		/// <summary>
		/// With no positive data value, each effect adds the balance sheet's cost for its level
		/// times the effect's own money cost. The sum is scaled by costMultiplier and rounded:
		/// costs 5 and 8, effect costs 2 and 1, and multiplier 1.5 give (10 + 8) × 1.5 = 27.
		/// </summary>
		public override int GetFullItemMoneyValue()
        {
			if(itemData.moneyValue.Get() > 0)
            {
				return itemData.moneyValue.Get();
            }
			else
            {
				RPGBalanceSheet rpgBalanceSheet = RPGBalanceSheet.Instance;
				float totalValue = 0f;

				foreach(LeveledStatusEffect statusEffect in itemData.statusEffects.Get())
                {
					float level = statusEffect.Level;
					float cost = statusEffect.StatusEffect.itemMoneyCost;

					// The level is truncated to an int before the lookup.
					totalValue += rpgBalanceSheet.statusEffectMoneyCost.GetFloat((int)level) * cost;
				}

				float costMultiplier = itemData.costMultiplier.Get();
                return Mathf.RoundToInt(totalValue * costMultiplier);
            }
        }

		#region IQuickslotItem

		float IQuickslotItem.GetTotalQuickUseCooldownDuration()
		{
			return itemData.quickslotCooldownTime.Get();
		}

		/// <summary>
		/// Both quick use and quick selection consume the item at once and report completion
		/// immediately.
		/// </summary>
		bool IQuickslotItem.TriggerQuickUse(Action onComplete)
		{
			OnInventorySelect(1);
			onComplete?.Invoke();
			return true;
		}

		bool IQuickslotItem.EnableQuickUse(bool isPlayer)
		{
			// Only player owners can quick-use.
			return isPlayer;
		}

		void IQuickslotItem.TriggerQuickSelection(Action onComplete)
		{
			OnInventorySelect(1);
			onComplete?.Invoke();
		}

		#endregion

		void IHoverItem.OnHoverStateChange(bool hoverState)
        {

			foreach(var se in itemData.statusEffects.Get())
            {
				foreach(var data in se.StatusEffect.effects)
                {
					data.OnInventoryHover(hoverState, se.Level, se.Lifetime);
				}
            }
        }

		Dictionary<LeveledStatusEffect, string> IStatusEffectTooltipItem.GetStatusEffectTooltips() 
		{
			var dict = new Dictionary<LeveledStatusEffect, string>();
			foreach (var se in itemData.statusEffects.Get())
            {
				string tooltip = se.StatusEffect.GetTooltip(se.Level, se.Lifetime, true);
				// Effects with no tooltip text are left out of the result.
				if (!string.IsNullOrEmpty(tooltip))
					dict.Add(se, tooltip);
			}
			return dict;
		}

		/// <summary>
		/// Applies effects, plays the consume sound and removes one item, then returns false.
		/// </summary>
		public override bool OnInventorySelect(int mouse)
		{
			inventory.OwnerChar.ApplyEffects(itemData.statusEffects.Get());
			inventory.OwnerChar.PlaySound(itemData.onConsumeSounds.Get(), 1f, true, MixerGroup.sfx);
			inventory.RemoveItem(this, 1, false, true);
			return false;
		}
	}
}
