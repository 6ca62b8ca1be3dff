/*
 * Rebuilds the faction list each time the panel is enabled. It destroys the old rows, then makes
 * one row for each faction that FactionListItemUI.ShouldDisplay accepts for the player, using the
 * current reputation and bounty. The set of factions is loaded from the lookup table on the first
 * enable only and reused after that.
 */
using Garrato.Utility;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.UI
{
    public class FactionListUI : MonoBehaviour
    {
        [SerializeField] private GameObject factionListItemPrefab;
        [SerializeField] private Transform listTransform;

        private List<Faction> scannedFactions;

        private void OnEnable()
        {
            for (int i = 0; i < listTransform.childCount; i++)
            {
                Destroy(listTransform.GetChild(i).gameObject);
            }

            if (scannedFactions == null)
            {
                // Only the asset scan is cached. Display state is checked again on every enable.
                scannedFactions = BuiltLookupTable.GetAssetsOfType<Faction>();
            }

            foreach (var faction in scannedFactions)
            {
                if (FactionListItemUI.ShouldDisplay(faction, PlayerCharacter.instance))
                {
                    var newFactionItem = Instantiate(factionListItemPrefab).GetComponent<FactionListItemUI>();
                    // Passing false keeps the prefab's local position, rotation and scale relative
                    // to the list rather than its world placement.
                    newFactionItem.transform.SetParent(listTransform, false);
                    newFactionItem.Init(faction, PlayerCharacter.instance);
                }
            }
        }
    }

}
