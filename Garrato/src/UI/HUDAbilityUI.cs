/*
 * Builds the HUD row of ability slots from the player's shortcuts and rebuilds it on every
 * controller OnChange. Each build cleans up the old items and destroys every child of listRoot. It
 * then creates one item per index below maxSlotCount, skipping empty shortcuts unless showAllSlots
 * is set.
 */
using Garrato.Item;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.UI
{
    public class HUDAbilityUI : MonoBehaviour
    {
        public Transform listRoot;
        public GameObject slotItemPrefab;
        public bool showAllSlots;

        private List<HUDAbilityItemUI> buildSlots;

        private void Awake()
        {
            // The player instance must already exist at Awake.
            PlayerCharacter.instance.AbilityController.OnChange += BuildItems;
            BuildItems();
        }

        private void BuildItems()
        {
            if (buildSlots != null)
            {
                foreach (var slot in buildSlots)
                {
                    slot?.Cleanup();
                }
            }

            buildSlots = new List<HUDAbilityItemUI>();

            for (int i = listRoot.childCount - 1; i >= 0; i--)
			{
				Object.Destroy(listRoot.GetChild(i).gameObject);
			}

            var shortcuts = PlayerCharacter.instance.AbilityController.GetShortcuts();

			for (int i = 0; i < CharacterAbilityController.maxSlotCount; i++)
			{
                // An empty shortcut records null in buildSlots, so entries stay aligned with slot
                // indices.
                if (shortcuts[i]?.AbilityInstance == null)
                {
                    buildSlots.Add(null);
                    if (!showAllSlots)
                    {
                        continue;
                    }
                }

                // unlockedSlots counts from 1: with unlockedSlots 2, indices 0 and 1 are unlocked
                // and index 2 is locked.
                bool isLocked = i + 1 > PlayerCharacter.instance.AbilityController.unlockedSlots;
                HUDAbilityItemUI item = Instantiate(slotItemPrefab, listRoot).GetComponent<HUDAbilityItemUI>();
                item.Init(i, shortcuts[i], isLocked);

                if (shortcuts[i]?.AbilityInstance != null)
                {
                    buildSlots.Add(item);
                }
            }
        }
    }
}
