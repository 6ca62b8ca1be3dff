/*
 * Fills one journal entry row. Each of the category, title and content texts is shown only when
 * the entry sets that field; the others are hidden.
 */
using TMPro;
using UnityEngine;

namespace Garrato.UI
{
    public class JournalEntryUI : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI categoryText;

        [SerializeField]
        private TextMeshProUGUI titleText;

        [SerializeField]
        private TextMeshProUGUI contentText;

        public void Init(JournalEntry entry)
        {
            // Only null hides a field; an empty string still shows its text object. Every branch
            // sets the active state explicitly, so a reused row never keeps the visibility of a
            // previous entry.
            if (entry.categoryID != null)
            {
                categoryText.gameObject.SetActive(true);
                categoryText.text = entry.categoryID;
            }
            else
                categoryText.gameObject.SetActive(false);

            if (entry.title != null)
            {
                titleText.gameObject.SetActive(true);
                titleText.text = entry.title;
            }
            else
                titleText.gameObject.SetActive(false);

            if (entry.content != null)
            {
                contentText.gameObject.SetActive(true);
                // Only the content passes through the master data's color-code conversion; the
                // category and title are shown as they are.
                contentText.text = GarratoMasterData.Instance.ApplyColorCodes(entry.content);
            }
            else
                contentText.gameObject.SetActive(false);
        }
    }
}
