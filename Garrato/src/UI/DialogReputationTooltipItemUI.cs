/*
 * Shows one reputation row: a title, the status string for a relationship value, and a sprite and
 * color chosen by the value's bucket.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
    public class DialogReputationTooltipItemUI : MonoBehaviour
    {
        public List<Sprite> reputationSprites;
        public List<Color> reputationColors;

        public Image image;
        public TMP_Text titleText;
        public TMP_Text statusText;

        public void Init(string title, float relationship)
        {
            // Shifts the relationship by 3 and clamps it to 0..6, so both lists need seven
            // entries. For example, 2.2 becomes 5.2 and floors to 5, and anything below -3 gives
            // 0.
            var index = Mathf.FloorToInt(Mathf.Clamp(relationship + 3, 0, 6));
            titleText.text = title;
            statusText.text = Faction.GetFactionReputationString(relationship);
            statusText.color = reputationColors[index];
            image.sprite = reputationSprites[index];
            image.color = reputationColors[index];
        }
    }
}
