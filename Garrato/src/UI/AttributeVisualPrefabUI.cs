/*
 * Shows one character stat as a name and value row, and offers the tooltips of the stat's
 * modifiers on hover. Init stores the stat and an optional preview array, fills the name from the
 * master data, then calls UpdateVisual. UpdateVisual writes either a previewed value, or the
 * current value with its difference from base and a matching colour. On pointer enter, a tooltip
 * is requested from the GameGUIManager found among the parents, but only if GetTooltipString
 * yields non-blank text. The ITooltipOwner members supply the tooltip name and text, and fall back
 * to customTooltip when no stat is set.
 */
using System.Collections.Generic;
using Garrato.Item;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Garrato.UI
{
    public class AttributeVisualPrefabUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ITooltipOwner
    {
        public Color normalColor;
        public Color modPlusColor;
        public Color modSubColor;
        public Color modTooltipColor = Color.white;
        public TextMeshProUGUI nameText;
        public TextMeshProUGUI valueText;

        public string customTooltip;

        private bool isSkill;

        private int[] modificiatonsArray;
        private int modificationIndex;

        private CharStatValue stat;

        /// <summary>
        /// modificationIndex defaults to -1 and is only read when an array is passed, so callers
        /// passing an array must also pass an index inside it.
        /// </summary>
        public void Init(CharStatValue stat, int[] modificiatonsArray = null, int modificationIndex = -1)
        {
            this.modificiatonsArray = modificiatonsArray;
            this.modificationIndex = modificationIndex;


            nameText.text = GarratoMasterData.Instance.GetStatTypeById(stat.id).statName;

            this.stat = stat;
            UpdateVisual();
        }

        public void UpdateVisual()
        {
            if (modificiatonsArray != null)
            {
                // Preview mode shows the base value plus the array entry at modificationIndex,
                // with no modifier suffix and no colour change; for example, base 10 and entry 3
                // show "13".
                valueText.text = (modificiatonsArray[modificationIndex] + stat.BaseValue).ToString();
                return;
            }

            valueText.text = stat.Value.ToString();

            //Augment + Value
            if (stat.Value > stat.BaseValue)
            {
                valueText.color = modPlusColor;
                // For example, a Value of 12 over a BaseValue of 10 gives "12 (+2)".
                valueText.text += string.Format(" (+{0})", stat.Value - stat.BaseValue);
            }
            //Augment - Value
            else if (stat.Value < stat.BaseValue)
            {
                // The difference is already negative, so the format adds no sign of its own: a
                // Value of 8 and a BaseValue of 10 give "8 (-2)".
                valueText.text += string.Format(" ({0})", stat.Value - stat.BaseValue);
                valueText.color = modSubColor;
            }
            else
            {
                valueText.color = normalColor;
            }
        }

        /// <summary>
        /// Joins the non-blank tooltip of each entry in stat.Mods with commas, and Trim then
        /// removes the trailing comma. Two mods "A" and "B" give "A,B", and no mods give an empty
        /// string.
        /// </summary>
        private string GetTooltipString()
        {
            string s = "";
            if (stat == null)
            {
                // Without a stat, the custom tooltip becomes the whole text, so OnPointerEnter
                // still opens a tooltip for rows that only have a non-blank customTooltip.
                return customTooltip;
            }
            foreach (var mod in stat.Mods)
            {
                if (!mod.Value.tooltip.IsNullOrWhitespace())
                {
                    s += mod.Value.tooltip;
                    s += ",";
                }
            }

            s = s.Trim(',');

            return s;
        }

        List<string> ITooltipOwner.GetTooltipData()
        {
            if (stat == null)
            {
                return new List<string>() { customTooltip };
            }
            return new List<string>()
            {
                GetTooltipString()
            };
        }

        string ITooltipOwner.GetTooltipName()
        {
            if (stat == null)
            {
                return null;
            }
            return GarratoMasterData.Instance.GetStatTypeById(stat.id).statName;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Rows whose tooltip text is blank never request a tooltip.
            if (GetTooltipString().IsNullOrWhitespace()) return;
            GameGUIManager GUIManager = GetComponentInParent<GameGUIManager>();
            if (GUIManager != null)
            {
                GUIManager.SetTooltip(this);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            GameGUIManager GUIManager = GetComponentInParent<GameGUIManager>();
            if (GUIManager != null)
            {
                GUIManager.HideTooltip(this);
            }
        }
    }
}
