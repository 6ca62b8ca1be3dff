/*
 * Shows details of one hovered item: name, description, type or stat requirement, weight, value,
 * stolen flag, stat rows, and status-effect or icon rows. Callers use the static ApplyItem and
 * ClearItem, which reach only the object that set itself as Instance on enable because
 * becomeInstance is checked. ApplyItemInternal tells the previous and the new IHoverItem about
 * their hover change, stores the item, then fills the panel. ClearItemInternal acts only if the
 * given item is still the one shown, so a late clear for an older item leaves the newer one
 * visible.
 */
using System;
using System.Collections.Generic;
using Animancer;
using Garrato.Item;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
	public class ItemInfoListUI : MonoBehaviour
	{
		public static ItemInfoListUI Instance;

		[SerializeField] private bool becomeInstance;
		public bool hideOnLeave;

		[Header("Visual")]
		[SerializeField] private string minSkillFormat = "{0} Skill: <C>{1}/{2}</C>";
		[SerializeField] private Color minSkillSuccessColor;
		[SerializeField] private Color minSkillFailureColor;

		[Header("Local References")]
		[SerializeField] private ContentSizeFitter contentSizeFitter;
		[SerializeField] private Transform layoutRebuild;
		[SerializeField] private Transform mainTransform;
		[SerializeField] private Transform listTransform;
		[SerializeField] private Transform statusEffectListTransform;
		[SerializeField] private Transform stolenTextTransform;
		[SerializeField] private ItemVisualScreen visualScreen;
		[SerializeField] private TMP_Text titleText;
		[SerializeField] private TMP_Text descriptionText;
		[SerializeField] private TMP_Text typeText;
		[SerializeField] private TMP_Text typeRequirementText;
		[SerializeField] private TMP_Text weightText;
		[SerializeField] private TMP_Text valueText;
		[SerializeField] private TMP_Text debugText;

		[Header("Prefabs")]
		[SerializeField] private GameObject statPrefab;
		[SerializeField] private GameObject statusEffectPrefab;

		private BaseItem item;

		void OnEnable()
		{
			if (becomeInstance){ Instance = this; }
			// The panel starts hidden until an item is applied.
			mainTransform.gameObject.SetActive(false);
		}

		private void OnDisable()
		{
			// Clearing Instance on disable stops static calls from reaching an inactive panel, and
			// the shown item then gets its hover-off notice.
			if (becomeInstance){Instance = null;}
			if(item != null)
				ClearItemInternal(item);
		}

		private void ApplyItemInternal(BaseItem item, InventoryUI inventoryUI)
		{
			// The old item is told it lost hover before the field is overwritten; otherwise it
			// would stay in its hovered state.
			if (this.item != null && this.item is IHoverItem hover)
			{
				hover.OnHoverStateChange(false);
			}

			if (item is IHoverItem newHover)
			{
				newHover.OnHoverStateChange(true);
			}

			this.item = item;

			mainTransform.gameObject.SetActive(true);
			visualScreen?.SetItem(item);
			SetBasicStuff(inventoryUI);

			UpdateStatValues();
			UpdateEnchantments();
		}

		private void ClearItemInternal(BaseItem item)
		{
			if (this.item == item)
			{
				if (item is IHoverItem hover)
				{
					hover.OnHoverStateChange(false);
				}
				mainTransform.gameObject.SetActive(false);
				visualScreen?.SetItem(null);
			}
		}

		/// <summary>
		/// Each reference is optional; a field left unset in the inspector just skips its part.
		/// </summary>
		private void SetBasicStuff(InventoryUI inventoryUI)
		{
			if(titleText != null)
			{
				titleText.text = item.GetFullItemName();
			}

			if(descriptionText != null)
			{
				descriptionText.text = item.GetTooltipDescription();
				// Hides the description line when the tooltip text is empty.
				descriptionText.gameObject.SetActive(!string.IsNullOrEmpty(descriptionText.text));
			}

			if(typeText != null)
			{
				string type = item.GetTooltipItemType();

				typeText.text = type;
				typeText.gameObject.SetActive(!string.IsNullOrEmpty(type));
			}

			if (typeRequirementText != null)
			{
				// Shows a requirement only for equipment whose minimum stat has an id and a
				// required value above 1, and the type line is then hidden in its place.
				if(item is EquipItem equipItem && equipItem.GetMinimumStat().Item1 != null && equipItem.GetMinimumStat().Item2 > 1)
				{
					var minimumStat = equipItem.GetMinimumStat();

					int playerStat = PlayerCharacter.instance.Stats.GetStat(minimumStat.Item1).Value;

					bool playerMeetsMinimum = playerStat >= minimumStat.Item2;

					var stat = GarratoMasterData.Instance.GetStatTypeById(minimumStat.Item1);

					string color = ColorUtility.ToHtmlStringRGB(playerMeetsMinimum ? minSkillSuccessColor : minSkillFailureColor);

					// With the default format, a stat named Strength, a player value of 8 and a
					// minimum of 10 give "Strength Skill: <C>8/10</C>". The <C> markers are then
					// swapped for a TextMeshPro color tag using the failure color, since 8 is
					// below 10.
					var minText = string.Format(minSkillFormat, stat.statName, playerStat, minimumStat.Item2);
					minText = minText.Replace("<C>", $"<color=#{color}>").Replace("</C>", "</color>");
					typeRequirementText.text = minText;
					typeRequirementText.gameObject.SetActive(true);

					if (typeText != null)
					{
						typeText.gameObject.SetActive(false);
					}
				}
				else
				{
					typeRequirementText.gameObject.SetActive(false);
				}
			}
			
			if(weightText != null)
			{
				weightText.text = item.GetFullItemWeight().ToString();
			}

			if(valueText != null)
			{
				// The value comes from the calling InventoryUI, so ApplyItem needs a non-null
				// inventoryUI whenever valueText is set.
				valueText.text = inventoryUI.CalculateItemValue(item).value.ToString();
			}

			if(debugText != null)
			{
				// Lists each enchantment and status effect with its level, each entry starting on
				// a new line.
				string debugString = "";

				if (item is EquipItem equipItem)
				{
					foreach (EquipItem.EnchantmentState enchantment in equipItem.GetEnchantments())
					{
						debugString += "\n" + enchantment.data.enchantmentName + " (lvl " + enchantment.level + ")";
					}
				}

				if(item is IStatusEffectTooltipItem statusEffectItem)
				{
					foreach(var pair in statusEffectItem.GetStatusEffectTooltips())
					{
						debugString += "\n" + pair.Key.StatusEffect.statusEffectName + " (lvl " + pair.Key.Level + ")";
					}
				}

				debugText.text = debugString;
			}

			if(stolenTextTransform != null)
			{
				stolenTextTransform.gameObject.SetActive(item.isStolen);
			}
		}

		private void UpdateStatValues()
		{
			if(listTransform == null)
				return;

			// Old rows are removed first; Destroy is deferred to the end of the frame, so the loop
			// over childCount still sees every old child.
			for (int i = 0; i < listTransform.childCount; i++)
			{
				Destroy(listTransform.GetChild(i).gameObject);
			}

			var infos = item.GetItemStatInfos();

			foreach (var info in infos)
			{
				GameObject inst = Instantiate(statPrefab, listTransform);

				inst.GetComponent<ItemInfoStatUI>().SetInfo(info);
			}
		}

		private void UpdateEnchantments()
		{
			if(statusEffectListTransform == null)
				return;

			for(int i = 0; i < statusEffectListTransform.childCount; i++)
			{
				Destroy(statusEffectListTransform.GetChild(i).gameObject);
			}

			var statusEffectItem = item as IStatusEffectTooltipItem;
			var simpleIconItem = item as ISimpleIconTooltipItem;

			// Items that offer neither kind of tooltip hide the whole list.
			if (statusEffectItem == null && simpleIconItem == null)
			{
				statusEffectListTransform.gameObject.SetActive(false);
				return;
			}

			// The list stays visible only if at least one row was added, so items that implement
			// the interfaces but return empty collections also hide it.
			bool anyFilled = false;

			if (statusEffectItem != null)
			{
				Dictionary<LeveledStatusEffect, string> statusEffects = statusEffectItem.GetStatusEffectTooltips();
				if (statusEffects.Count > 0)
				{
					anyFilled = true;
				}

				foreach (var pair in statusEffects)
				{
					GameObject tooltipInst = Instantiate(statusEffectPrefab, statusEffectListTransform);
					tooltipInst.GetComponent<StatusEffectTooltipUI>().SetStatusEffect(pair.Key, pair.Value);
				}
			}

			if (simpleIconItem != null)
			{
				List<(Sprite, Color, string)> simpleIcons = simpleIconItem.GetSimpleIconTooltips();
				if (simpleIcons.Count > 0)
				{
					anyFilled = true;
				}

				foreach ((Sprite icon, Color color, string tooltip) in simpleIcons)
				{
					GameObject tooltipInst = Instantiate(statusEffectPrefab, statusEffectListTransform);
					tooltipInst.GetComponent<StatusEffectTooltipUI>().SetSimpleIcon(icon, color, tooltip);
				}
			}

			statusEffectListTransform.gameObject.SetActive(anyFilled);
		}

		/// <summary>
		/// Does nothing when no panel is registered as Instance.
		/// </summary>
		public static void ApplyItem(BaseItem item, InventoryUI inventoryUI)
		{
			Instance?.ApplyItemInternal(item, inventoryUI);
		}

		public static void ClearItem(BaseItem item)
		{
			Instance?.ClearItemInternal(item);
		}
	}
}
