/*
 * Runs an on/off picker over a set of named entries, each with an icon and an optional
 * description, paid for from a shared point pool. Init stores the entry data and must come before
 * the first OnOpen, because the flag array takes its length from the names. OnOpen rebuilds one
 * button per entry and fills the pool on first open only. Each button click goes through
 * OnStatClick, which flips the entry's flag, moves one point, refreshes the count text and the
 * previews, then raises OnUpdate. Randomize needs the flags and buttons that OnOpen creates.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
    /// <summary>
    /// Trait picker: each entry is on or off and costs one point.
    /// </summary>
    [Serializable]
    public class SelectStats
    {
        #region Local Variables
        [Header("References")]
        [SerializeField] private GameObject prefabList;
        [SerializeField] private GameObject prefabListColumn2;
        [SerializeField] private TextMeshProUGUI pointsRemainingText;
        [SerializeField] private GameObject previewList;

        [Header("Prefabs")]
        [SerializeField] private GameObject upgradePrefab;
        [SerializeField] private GameObject previewPrefab;

		public Action OnUpdate;

		[NonSerialized]
		public int currentPoints = 0;

        private bool infinitePoints = false;
        [Header("Settings")]
        [SerializeField] private int startingPoints = 10;

        /// <summary>
        /// One flag per entry, with its index matching listNames, listSprites, listDescriptions and
        /// generatedPrefabs. GetModifications hands out this same array, so callers see later
        /// changes.
        /// </summary>
        private bool[] listModifications;
        /// <summary>
        /// Buttons kept in entry order, so position i in this list is entry i when
        /// UpdateToggleStates runs.
        /// </summary>
        private List<GameObject> generatedPrefabs = new List<GameObject>();
        private string[] listNames;
        private string[] listDescriptions;
        private Sprite[] listSprites;

        private bool initialized = false;
        #endregion

        /// <summary>
        /// Each pass skips with about half chance, so fewer than startingPoints may be spent;
        /// the points left stay to be spent.
        /// </summary>
        public void Randomize()
        {
            currentPoints = 0;

            for (int i = 0; i < listModifications.Length; i++)
            {
                listModifications[i] = false;
            }


            // Example: with startingPoints 10 and 6 entries, the loop runs at most 6 passes. If
            // three passes pick an entry, remainingPoints ends at 7, and currentPoints becomes 7.
            int remainingPoints = startingPoints;

            List<int> remainingAttributes = new List<int>();

            for (int i = 0; i < listModifications.Length; i++)
            {
                remainingAttributes.Add(i);
            }

            for (int i = 0; i < listModifications.Length; i++)
            {
                // A pass picks an entry only when Random.value is 0.5 or lower.
                if (UnityEngine.Random.value > 0.5f) continue;

                remainingPoints--;

                // Drawing from the shrinking index list means no entry can be picked twice.
                var listIndex = remainingAttributes[UnityEngine.Random.Range(0, remainingAttributes.Count)];
                remainingAttributes.Remove(listIndex);

                listModifications[listIndex] = true;

                // Stops once the points are used, which also keeps remainingAttributes from
                // running out.
                if (remainingPoints == 0) break;
            }

            currentPoints = remainingPoints;

            // Previews are rebuilt from the new flags, then the flags are pushed onto the buttons
            // that OnOpen already made.
            UpdatePreviews();

            UpdateToggleStates();

            UpdatePointText();
        }

        /// <summary>
        /// Returns non-raced modifications to list
        /// </summary>
        public bool[] GetModifications()
        {
            return listModifications;
        }

        /// <param name="names">Display names for each modifier</param>
        /// <param name="descriptions">Descriptions for each modifier</param>
        /// <param name="icons">Icons to display for each modifier</param>
        public void Init(string[] names, Sprite[] icons, string[] descriptions = null)
        {
            // These are stored as references, not copies. Names and icons need at least one item
            // per flag. Descriptions may be null, and both AddSkillUpgrader and UpdatePreviews
            // check for that.
            listNames = names;
            listSprites = icons;
            listDescriptions = descriptions;
        }

        public void OnOpen()
        {
            // Unity's Destroy takes effect at the end of the frame, so childCount does not shrink
            // while this loop runs.
            for (int i = 0; i < prefabList.transform.childCount; i++)
            {
                UnityEngine.Object.Destroy(prefabList.transform.GetChild(i).gameObject);
            }

            if (prefabListColumn2 != null)
            {
                for (int i = 0; i < prefabListColumn2.transform.childCount; i++)
                {
                    UnityEngine.Object.Destroy(prefabListColumn2.transform.GetChild(i).gameObject);
                }
            }

            // A fresh list is needed so its indexes line up with the buttons added below.
            generatedPrefabs = new List<GameObject>();

			// Picks are kept across reopenings; the length comes from names on first open only.
			if (listModifications == null || listModifications.Length == 0)
			{
                listModifications = new bool[listNames.Length];
			}


			for (int i = 0; i < listModifications.Length; i++)
            {
                AddSkillUpgrader(i);
            }

            // Only the first open fills the points, so reopening keeps what was spent.
            if (!initialized) currentPoints = startingPoints;

            UpdatePointText();

            UpdatePreviews();

            initialized = true;
        }

        private void UpdatePointText()
        {
            if (!infinitePoints) pointsRemainingText.text = "(" + currentPoints.ToString() + "/" + startingPoints.ToString() + ") Remaining";
            else pointsRemainingText.text = "(INF /" + startingPoints.ToString() + ") Remaining";
        }
        

        public void AddSkillUpgrader(int index)
        {
            GameObject panel = UnityEngine.Object.Instantiate(upgradePrefab);

            if (prefabListColumn2 != null)
            {
                // With a second column, even indexes go left and odd ones go right. For example,
                // entry 3 lands in prefabListColumn2.
                panel.transform.SetParent(index % 2 == 0 ? prefabList.transform : prefabListColumn2.transform);
            }
            else
            {
                panel.transform.SetParent(prefabList.transform);
            }
            
            panel.transform.localScale = Vector3.one;

            IconButtonUI buttonUI = panel.GetComponent<IconButtonUI>();

            // The index is captured so each button toggles its own entry.
            buttonUI.Init(listNames[index], listSprites[index], null, () =>
            {
                OnStatClick(index, buttonUI);
            }, listDescriptions != null ? listDescriptions[index] : null);

            // On reopening, this shows the picks that were kept from before.
            buttonUI.SetToggleState(listModifications[index]);

            generatedPrefabs.Add(panel);
        }
        
        private void UpdatePreviews()
        {
            if (previewList == null || previewPrefab == null) return;


            for (int i = 0; i < previewList.transform.childCount; i++)
            {
                UnityEngine.Object.Destroy(previewList.transform.GetChild(i).gameObject);
            }

            // Previews show only the picked entries.
            for (int i = 0; i < listModifications.Length; i++)
            {
                if (listModifications[i])
                {
                    GameObject panel = UnityEngine.Object.Instantiate(previewPrefab);
                    // localScale is reset right after parenting, so every preview shows at its
                    // prefab size under the list.
                    panel.transform.SetParent(previewList.transform);
                    panel.transform.localScale = Vector3.one;
                    IconButtonUI buttonUI = panel.GetComponent<IconButtonUI>();

                    // Preview buttons get no click action and show as untoggled. They only display
                    // the picked entry.
                    buttonUI.Init(listNames[i], listSprites[i], null, null, listDescriptions != null ? listDescriptions[i] : null);
                    buttonUI.SetToggleState(false);
                }
            }

            
        }

        private void UpdateToggleStates()
        {
            for (int i = 0; i < generatedPrefabs.Count; i++)
            {
                IconButtonUI buttonUI = generatedPrefabs[i].GetComponent<IconButtonUI>();

                // Flags are read by list position, which relies on generatedPrefabs holding one
                // button per entry in index order.
                buttonUI.SetToggleState(listModifications[i]);
            }
        }

        public void OnStatClick(int index, IconButtonUI optionUI)
        {
            // Picking a new entry needs a point left; undoing a pick always works.
            if (listModifications[index] == false && currentPoints <= 0) return;

            // Example: with 1 point left, picking an entry drops the count to 0. Another unpicked
            // entry is then refused, and unpicking one returns the count to 1.
            bool newState = !listModifications[index];

            listModifications[index] = newState;

            if (newState)
                currentPoints--;
            else
                currentPoints++;

            // The flag is already updated above. Toggle only changes what the clicked button
            // shows.
            optionUI.Toggle();

            UpdatePointText();
            UpdatePreviews();

            OnUpdate?.Invoke();
        }
    }
}
