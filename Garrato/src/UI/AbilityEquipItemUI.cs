/*
 * Shows one ability row with the ability's name, icon, tint and an equipped marker taken from the
 * player's slotted state, and hands button presses to the callback stored by Init.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
	public class AbilityEquipItemUI : MonoBehaviour
	{
		public TMP_Text nameText;
		public Image iconImage;
		public Transform equipIcon;

		private Action OnClick;

		public void Init(CharacterAbility ability, Action onClick)
		{
			nameText.text = ability.AbilityName;
			iconImage.sprite = ability.AbilityIcon;
			iconImage.color = ability.AbilityColor;
			equipIcon.gameObject.SetActive(PlayerCharacter.instance.AbilityController.IsAbilitySlotted(ability));
			OnClick = onClick;
		}

		public void ButtonOnClick()
		{
			// Does nothing if Init was never called.
			OnClick?.Invoke();
		}
	}
}
