/*
 * Fills one tooltip row with an icon, an optional level and text, taken either from a leveled
 * status effect or from a plain sprite and color.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
	public class StatusEffectTooltipUI : MonoBehaviour
	{
		[SerializeField] private Image iconImage;
		[SerializeField] private TMP_Text levelText;
		
		[SerializeField] private Sprite defaultIcon;

		[SerializeField] private TMP_Text tooltipText;

		public void SetStatusEffect(LeveledStatusEffect statusEffect, string tooltip)
		{
			iconImage.sprite = statusEffect.StatusEffect.statusEffectIcon;
			Color color = statusEffect.StatusEffect.Color != null ? statusEffect.StatusEffect.Color.color : Color.white;
			// Alpha is forced to 1 and a pure black color falls back to white so the icon stays
			// visible, and a missing sprite falls back to defaultIcon.
			iconImage.color = new Color(color.r, color.g, color.b, 1);
			if(iconImage.color == Color.black)
				iconImage.color = Color.white;

			if(iconImage.sprite == null)
			{
				iconImage.sprite = defaultIcon;
			}

			levelText.text = StatusEffectIconPrefabUI.GetLevel(statusEffect.Level);

			tooltipText.text = tooltip;
		}

		/// <summary>
		/// Leaves levelText as it is.
		/// </summary>
		public void SetSimpleIcon(Sprite icon, Color color, string tooltip)
		{
			iconImage.sprite = icon;
			iconImage.color = new Color(color.r, color.g, color.b, 1);
			if (iconImage.color == Color.black)
				iconImage.color = Color.white;

			if (iconImage.sprite == null)
			{
				iconImage.sprite = defaultIcon;
			}

			tooltipText.text = tooltip;
		}
	}
}
