/*
 * Holds tooltip prefabs, a font size for each FontSize value, positive and negative colours, and a
 * list of icon sprites keyed by TooltipIcon. GetFontSize maps the enum to its field, and
 * GetIconSprite scans the icon list in order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Item
{
    [Serializable]
    public class TooltipAssetData
    {
        public List<TooltipIconSet> icons;

        [Serializable]
        public struct TooltipIconSet
        {
            public TooltipIcon type;
            public Sprite sprite;
        }

        public GameObject simpleTooltipPrefab;
        public GameObject iconPrefab;
        public GameObject iconListPrefab;
        public GameObject barTooltipPrefab;
        
        public enum TooltipIcon
        {
            weight,
            value,
            defense,
            damage
        }

        public enum FontSize
        {
            Normal,
            Large,
            Header
        }

        public float fontSizeNormal = 10;
        public float fontSizeLarge = 10;
        public float fontSizeHeader = 10;


        public Color negativeColor = Color.red;
        public Color positiveColor = Color.green;


        /// <summary>
        /// Any value other than Header or Large falls back to the normal size.
        /// </summary>
        public float GetFontSize(FontSize size)
        {
            if (size == FontSize.Header)
                return fontSizeHeader;
            if (size == FontSize.Large)
                return fontSizeLarge;

            return fontSizeNormal;
        }

        /// <summary>
        /// Returns the sprite of the first matching set, so later duplicates of a type are ignored.
        /// Returns null when no set matches.
        /// </summary>
        public Sprite GetIconSprite(TooltipIcon icon)
        {
            foreach(TooltipIconSet set in icons)
            {
                if (set.type == icon)
                    return set.sprite;
            }
            return null;
        }
    }
}
