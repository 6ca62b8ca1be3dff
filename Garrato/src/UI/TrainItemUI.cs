/*
 * Fills one training row for a stat with the next level and name, the price, the icon and a cost
 * color. When the trainer's level or the player's gold is too low, it also adds a failure tooltip
 * and disables the button. Clicking calls the supplied callback.
 */
using Garrato.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
	public class TrainItemUI : MonoBehaviour
	{
		[Header("Text")]
		[SerializeField]
		[Tooltip("0 = level, 1 = stat")]
		private string nameString = "{0} {1}";

		[SerializeField]
		[Tooltip("0 = cost")]
		private string costString = "{0}";

		[SerializeField]
		private Color textFailureColor = Color.red;
		[SerializeField]
		private Color textSuccessColor = Color.white;

		[Header("Tooltips")]
		[SerializeField]
		private string tooHighLevelTooltip = "Trainer cannot train at this level";
		[SerializeField]
		private string tooHighCostTooltip = "Not enough gold";
		[SerializeField]
		private Color tooltipFailureColor = Color.red;

		[SerializeField]
		private TMP_Text nameText;
		[SerializeField]
		private TMP_Text costText;

		[SerializeField]
		private Image iconImage;
		[SerializeField]
		private Button button;
		[SerializeField]
		private SimpleHoverTooltip tooltip;

		public void Init(StatType stat, CharacterBase trainer, System.Action onSelect)
		{
			// Both values come from the player instance: the level is the player's base value plus
			// one, and the price is the cost of that level.
			int price = TrainLayerUI.GetTrainingCost(stat, PlayerCharacter.instance);
			int level = TrainLayerUI.GetTrainingLevel(stat, PlayerCharacter.instance);

			nameText.text = string.Format(nameString, level, stat.statName);
			costText.text = string.Format(costString, price);

			iconImage.sprite = stat.icon;
			iconImage.color = stat.iconColor;

			bool trainerCanTrain = TrainerCanTrain(stat, trainer);
			bool hasGold = HasGold(price);

			costText.color = hasGold ? textSuccessColor : textFailureColor;

			// The level reason is checked first, so a row that fails both checks shows only the
			// level tooltip.
			if (!trainerCanTrain)
			{
				tooltip.enabled = true;
				tooltip.SetTooltip(tooHighLevelTooltip);
				tooltip.color = tooltipFailureColor;
			}
			else if (!hasGold)
			{
				tooltip.enabled = true;
				tooltip.SetTooltip(tooHighCostTooltip);
				tooltip.color = tooltipFailureColor;
			}
			else
			{
				tooltip.enabled = false;
			}

			// The button is only switched off here, never on; TrainLayerUI instantiates fresh rows
			// each time it rebuilds the list.
			if (!trainerCanTrain || !hasGold)
			{
				button.interactable = false;
			}

			button.onClick.AddListener(() => { onSelect(); });
		}

		private bool TrainerCanTrain(StatType stat, CharacterBase trainer)
		{
			int level = TrainLayerUI.GetTrainingLevel(stat, PlayerCharacter.instance);
			int trainerLevel = GetTrainerLevel(stat, trainer);

			// Example: a player base of 3 gives level 4, so a trainer with base 4 or more can
			// train it and one with base 3 cannot.
			return trainerLevel >= level;
		}

		private bool HasGold(int gold)
		{
			return PlayerCharacter.instance.Money >= gold;
		}

		private int GetTrainerLevel(StatType stat, CharacterBase trainer)
		{
			if (stat.isAttribute)
			{
				return (int)trainer.Stats.attributes.GetStat(stat.id).BaseValue;
			}
			else
			{
				return (int)trainer.Stats.skills.GetStat(stat.id).BaseValue;
			}
		}
	}
}
