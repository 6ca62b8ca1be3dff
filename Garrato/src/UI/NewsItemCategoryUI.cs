/*
 * Fills a patch category block with its name and one line per change, each formatted through
 * patchItemString, so a change "A" becomes "- A".
 */
using TMPro;
using UnityEngine;

namespace Garrato.UI
{
    public class NewsItemCategoryUI : MonoBehaviour
    {
        [SerializeField] private TMP_Text titleText;
        [SerializeField] private TMP_Text patchesText;

        [SerializeField] private string patchItemString = "- {0}";

        public void Init(NewsUI.PatchCategoryModel patch)
        {
            titleText.text = patch.categoryName;

            string patchText = "";

            for (int i = 0; i < patch.changes.Length; i++)
            {
                // Newlines go only between entries; an empty changes array leaves the text empty.
                patchText += (i == 0 ? "" : "\n") + string.Format(patchItemString, patch.changes[i]);
            }

            patchesText.text = patchText;
        }
    }
}
