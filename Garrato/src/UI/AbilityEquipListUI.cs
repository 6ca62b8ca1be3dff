/*
 * Rebuilds the list of the player's abilities each time the object is enabled, one row per
 * ability. Clicking a row toggles that ability between slotted and unslotted, then rebuilds so
 * every row's equipped marker matches the new state.
 */
using UnityEngine;

namespace Garrato.UI
{
	public class AbilityEquipListUI : MonoBehaviour
	{
		[SerializeField] private GameObject abilityItemPrefab;
		[SerializeField] private Transform listTransform;

		private void OnEnable()
		{
			Rebuild();
		}

		private void Rebuild()
		{
			for (int i = 0; i < listTransform.childCount; i++)
			{
				Destroy(listTransform.GetChild(i).gameObject);
			}

			foreach (var ability in PlayerCharacter.instance.AbilityController.GetAllAbilities())
			{
				AbilityEquipItemUI ui = Instantiate(abilityItemPrefab).GetComponent<AbilityEquipItemUI>();
				ui.transform.SetParent(listTransform, false);
				// The lambda captures the loop's ability, so each row reports its own ability.
				ui.Init(ability, () => OnSelect(ability));
			}
		}

		private void OnSelect(CharacterAbility ability)
		{
			if (PlayerCharacter.instance.AbilityController.IsAbilitySlotted(ability))
			{
				PlayerCharacter.instance.AbilityController.UnslotAbility(ability);
			}
			else
			{
				PlayerCharacter.instance.AbilityController.AutoSlotAbility(ability);
			}

			Rebuild();
		}
	}

}
