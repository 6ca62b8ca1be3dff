/*
 * Lets the player spend a pool of points across the stats of a CharStatList, with one upgrader row
 * per stat and optional preview rows. Init stores the list, the per-stat cap and the flags, and
 * must come before OnOpen. OnOpen rebuilds the rows and allocates listModifications, which
 * Randomize, GetModifications and ApplyUpgrade rely on. Row clicks arrive in OnSkillClick, which
 * shifts points between the pool and listModifications, refreshes every row and raises OnUpdate.
 * Choices persist across reopenings until Reset, and ApplyUpgrade writes them into the stats' base
 * values.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Garrato.UI
{
    [Serializable]
    public class ModifyStats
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

        /// <summary>
        /// Raised by Randomize and OnSkillClick after the spending changes.
        /// </summary>
        public Action OnUpdate;

        [NonSerialized]
        public int currentPoints = 0;

        [Header("Settings")]
        [SerializeField] private int startingPoints = 10;
        [SerializeField] private int maxDelta = 5;
        private bool infinitePoints = false;

        [Header("Colors")]
        [SerializeField] private Color modifiedColor = Color.green;
        [SerializeField] private Color normalColor = Color.white;
        [SerializeField] private Color remainingPointsColor = Color.white;
        [SerializeField] private Color remainingPointsNormalColor = Color.white;

        private CharStatList originalList;
        /// <summary>
        /// Pending extra points per stat, indexed like originalList.statList and
        /// generatedUpgradePrefabs.
        /// </summary>
        private int[] listModifications;
        private int[] raceModifiers;

        private int maxPoints;
        private bool allowReduce;
        private List<RacePreset.StatModifier> modifiers;

        private List<SkillUpgradePrefabUI> generatedUpgradePrefabs = new List<SkillUpgradePrefabUI>();
        private List<AttributeVisualPrefabUI> generatedPreviewPrefabs = new List<AttributeVisualPrefabUI>();


        /// <summary>
        /// While true, OnOpen keeps the existing modifications and point count instead of starting
        /// over.
        /// </summary>
        private bool initialized = false;
        #endregion

        public void Init(CharStatList originalList, int maxPoints, bool allowReduce = false, List<RacePreset.StatModifier> modifiers = null)
        {
            this.originalList = originalList;
            this.allowReduce = allowReduce;
            this.maxPoints = maxPoints;
            this.modifiers = modifiers == null ? new List<RacePreset.StatModifier>() : modifiers;
        }

        public void Randomize()
        {
            // Points remaining are cleared here and set from the random spend below.
            currentPoints = 0;

            for (int i = 0; i < listModifications.Length; i++)
            {
                listModifications[i] = 0;
            }


            int remainingPoints = startingPoints;

            List<int> remainingAttributes = new List<int>();

			for (int i = 0; i < listModifications.Length; i++)
			{
                remainingAttributes.Add(i);
			}

			for (int i = 0; i < listModifications.Length; i++)
            {
                // Visiting the stats in random order spreads the limited pool instead of always
                // favoring the first stats.
                var listIndex = remainingAttributes[UnityEngine.Random.Range(0, remainingAttributes.Count)];
                remainingAttributes.Remove(listIndex);

                // Room left under the cap; with maxPoints 10 and a base value of 7 this is 3.
                int remainingAttributesPoints = maxPoints - (int)originalList.statList[listIndex].BaseValue;

                if(remainingAttributesPoints == 0)
                    continue;

                // The integer Random.Range excludes its upper bound, so in that example the
                // increment is 0 to 2, and it is then capped by the pool.
                int increment = UnityEngine.Random.Range(0, remainingAttributesPoints);

                if (increment > remainingPoints) increment = remainingPoints;

                remainingPoints -= increment;

                listModifications[listIndex] = increment;
            }

            // Whatever the random spend left over becomes the unspent pool.
            currentPoints = remainingPoints;

            UpdateUpgradeAndPreviewPrefabChanges();

            UpdatePointText();

            OnUpdate?.Invoke();
        }

        /// <summary>
        /// Returns non-raced modifications to list
        /// </summary>
        public int[] GetModifications()
        {
            // This is the live array, so a caller writing to it changes the pending choices.
            return listModifications;
        }

        public void OnOpen()
        {
            for (int i = 0; i < prefabList.transform.childCount; i++)
            {
                // Object.Destroy takes effect at the end of the frame, so childCount stays stable
                // while this loop walks the children by index.
                UnityEngine.Object.Destroy(prefabList.transform.GetChild(i).gameObject);
            }

            if (prefabListColumn2 != null)
            {
                for (int i = 0; i < prefabListColumn2.transform.childCount; i++)
                {
                    UnityEngine.Object.Destroy(prefabListColumn2.transform.GetChild(i).gameObject);
                }
            }

            generatedUpgradePrefabs = new List<SkillUpgradePrefabUI>();

            List<CharStatValue> statValueList = originalList.statList;

			// A new array is made only on the first open, after Reset, or when none exists yet;
			// otherwise earlier choices are kept.
			if (!initialized || listModifications == null || listModifications.Length == 0)
			{
                listModifications = new int[statValueList.Count];
			}


			// Rows must exist before UpdatePreviews, which refreshes them by index.
			for (int i = 0; i < statValueList.Count; i++)
			{
                AddSkillUpgrader(i, statValueList[i]);
			}

            if (!initialized) currentPoints = startingPoints;

			initialized = true;

			UpdatePointText();

			UpdatePreviews();
        }

        public void Reset()
		{
			initialized = false;
		}

        private void UpdatePreviews()
        {
            if(previewList == null || previewPrefab == null) return;

            for (int i = 0; i < previewList.transform.childCount; i++)
            {
                UnityEngine.Object.Destroy(previewList.transform.GetChild(i).gameObject);
            }

            generatedPreviewPrefabs = new List<AttributeVisualPrefabUI>();
            
            for(int i = 0; i < listModifications.Length; i++)
            {
                GameObject panel = UnityEngine.Object.Instantiate(previewPrefab);
                panel.transform.parent = previewList.transform;
                panel.transform.localScale = Vector3.one;
                AttributeVisualPrefabUI apui = panel.GetComponent<AttributeVisualPrefabUI>();

                apui.Init(originalList.statList[i], listModifications, i);

                generatedPreviewPrefabs.Add(apui);

                // Runs after this preview is added, so index i exists in both lists.
                UpdateUpgradeAndPreviewPrefabChanges(i);
            }
        }

        public void UpdateUpgradeAndPreviewPrefabChanges()
        {
            for (int i = 0; i < listModifications.Length; i++)
            {
                UpdateUpgradeAndPreviewPrefabChanges(i);
            }
        }

        private void UpdateUpgradeAndPreviewPrefabChanges(int index)
        {
            // The shown value is base plus pending points, so base 6 with 2 added shows 8. With
            // allowReduce, both color arguments are normalColor.
            int finalValue = (int)originalList.statList[index].BaseValue + listModifications[index];
			generatedUpgradePrefabs[index].UpdateChanges(currentPoints, finalValue, allowReduce ? normalColor : modifiedColor, normalColor);

            if(generatedPreviewPrefabs.Count > 0)
                generatedPreviewPrefabs[index].UpdateVisual();
        }

        public void ApplyUpgrade()
        {
            List<CharStatValue> list = originalList.statList;
            for (int i = 0; i < list.Count; i++)
            {
                // Adds the pending points to each stat's base value; listModifications is left as
                // it is.
                list[i].BaseValue += listModifications[i];
            }
        }

        private void UpdatePointText()
        {
            // Produces text such as "(3/10) Remaining", or INF in place of the count when
            // infinitePoints is true.
            if (!infinitePoints) pointsRemainingText.text = "(" + currentPoints.ToString() + "/" + startingPoints.ToString() + ") Remaining";
            else pointsRemainingText.text = "(INF /" + startingPoints.ToString() + ") Remaining";

            // The count stays highlighted until the pool is fully spent.
            if (currentPoints == 0) pointsRemainingText.color = remainingPointsNormalColor;
            else pointsRemainingText.color = remainingPointsColor;

        }

        public void AddSkillUpgrader(int index, CharStatValue statValue)
        {
            int value = (int)statValue.BaseValue;

            GameObject panel = UnityEngine.Object.Instantiate(upgradePrefab);
            
            if(prefabListColumn2 != null)
            {
                // With a second column, even indexes go to prefabList and odd ones to
                // prefabListColumn2: 0, 2, 4 in the first and 1, 3, 5 in the second.
                panel.transform.SetParent(index % 2 == 0 ? prefabList.transform : prefabListColumn2.transform);
            }
			else
			{
                panel.transform.SetParent(prefabList.transform);
            }

            panel.transform.localScale = Vector3.one;
            SkillUpgradePrefabUI suui = panel.GetComponent<SkillUpgradePrefabUI>();

            suui.Init(statValue, index, value, maxPoints, maxDelta, infinitePoints, allowReduce, OnSkillClick);

            // Rows are added in stat order, so a row's list index matches its stat index.
            generatedUpgradePrefabs.Add(suui);
        }

        /// <summary>
        /// A positive modification spends from the pool and a negative one refunds it, so +1 with 4
        /// left gives 3. No bounds are checked here.
        /// </summary>
        public void OnSkillClick(int index, int modification)
        {
            listModifications[index] += modification;
            currentPoints -= modification;

            UpdatePointText();

            UpdateUpgradeAndPreviewPrefabChanges();

			OnUpdate?.Invoke();
        }
    }
}
