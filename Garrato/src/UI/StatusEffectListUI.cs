/*
 * Shows one icon per status effect of a bound character and rebuilds the whole list whenever that
 * character reports an effect added or removed. A character is bound through SetCharacter, or the
 * player instance is bound on enable or start when isPlayer is set. Subscriptions are dropped on
 * disable and restored on enable, with a refresh that picks up changes made in between. Optional
 * objects or components stay hidden while the character has no effects.
 */
using Garrato.UI;
using UnityEngine;

namespace Garrato.UI
{
	public class StatusEffectListUI : MonoBehaviour
	{
		[Header("References")]
		public Transform statusEffectIconTransform;

		[Header("Prefabs")]
		public GameObject statusEffectIconPrefab;

		public bool isPlayer = false;
		public GameObject hideIfEmpty = null;
		public MonoBehaviour hideComponentIfEmpty;

		public bool isHUD = false;

		private CharacterBase character;

		public void SetCharacter(CharacterBase newCharacter)
		{
			if (character != null)
			{
				character.OnStatusEffectAdd -= OnStatusEffectChange;
				character.OnStatusEffectRemove -= OnStatusEffectChange;
			}

			character = newCharacter;
			if (character != null)
			{
				// Removing before adding keeps exactly one subscription even when this character
				// was already bound.
				character.OnStatusEffectAdd -= OnStatusEffectChange;
				character.OnStatusEffectAdd += OnStatusEffectChange;
				character.OnStatusEffectRemove -= OnStatusEffectChange;
				character.OnStatusEffectRemove += OnStatusEffectChange;
			}
			UpdateStatusEffectIcons();
		}

		private void Start()
		{
			// Retries the player binding after OnEnable; if PlayerCharacter.instance is still
			// null, character stays null and nothing is shown.
			if (isPlayer && character == null)
			{
				SetCharacter(PlayerCharacter.instance);
			}
		}

		private void OnEnable()
		{
			// Both targets start hidden, and UpdateStatusEffectIcons shows them again once a bound
			// character has any effects.
			if (hideIfEmpty != null)
			{
				hideIfEmpty.SetActive(false);
			}
			if (hideComponentIfEmpty != null)
			{
				hideComponentIfEmpty.enabled = false;
			}

			if (isPlayer && character == null)
			{
				SetCharacter(PlayerCharacter.instance);
				UpdateStatusEffectIcons();
			}
			else if (character != null)
			{
				character.OnStatusEffectAdd -= OnStatusEffectChange;
				character.OnStatusEffectAdd += OnStatusEffectChange;
				character.OnStatusEffectRemove -= OnStatusEffectChange;
				character.OnStatusEffectRemove += OnStatusEffectChange;
				UpdateStatusEffectIcons();
			}
		}

		private void OnDisable()
		{
			if (character != null)
			{
				character.OnStatusEffectAdd -= OnStatusEffectChange;
				character.OnStatusEffectRemove -= OnStatusEffectChange;
			}
		}

		private void OnStatusEffectChange(StatusEffectInstance instance)
		{
			UpdateStatusEffectIcons();
		}

		public void UpdateStatusEffectIcons()
		{
			// Destroy is deferred to the end of the frame, so childCount stays fixed and this
			// index loop reaches every old icon.
			for (int i = 0; i < statusEffectIconTransform.childCount; i++)
			{
				Destroy(statusEffectIconTransform.GetChild(i).gameObject);
			}

			if (character == null)
			{
				return;
			}

			foreach (StatusEffectInstance effect in character.currentStatusEffects)
			{
				// HUD lists keep only ShowInHUD effects, and other lists keep only ShowInMiscUI
				// effects.
				if (isHUD && !effect.visibility.HasFlag(StatusEffectVisibility.ShowInHUD))
				{
					continue;
				}

				if (!isHUD && !effect.visibility.HasFlag(StatusEffectVisibility.ShowInMiscUI))
				{
					continue;
				}

				GameObject newIcon = Instantiate(statusEffectIconPrefab);
				newIcon.transform.SetParent(statusEffectIconTransform, false);
				newIcon.GetComponent<StatusEffectIconPrefabUI>().Init(effect);
			}

			if (hideIfEmpty != null)
			{
				// Follows the character's total effect count, which includes effects filtered out
				// above.
				hideIfEmpty.SetActive(character.currentStatusEffects.Count > 0);
			}
			if (hideComponentIfEmpty != null)
			{
				hideComponentIfEmpty.enabled = character.currentStatusEffects.Count > 0;
			}
		}
	}
}
