/*
 * Maps an editor hover state to a highlight colour. Hoverable and Hovered get cyan at low and high
 * alpha, HoverSelected gets green-cyan, and Selected gets green. Hidden and any other value get
 * fully transparent.
 */
using UnityEngine;

namespace Garrato.RecordSystem
{
    public class EditorHoverUtility
    {
        public enum EditorHoverState
        {
            Hidden,
            Hoverable,
            Hovered,
            Selected,
            HoverSelected
        }

        public static Color GetColor(EditorHoverState state)
        {
            if (state == EditorHoverState.Hoverable)
                return new Color(0, 1.0f, 1.0f, 0.2f);

            if (state == EditorHoverState.Hovered)
                return new Color(0, 1.0f, 1.0f, 0.7f);

            if(state == EditorHoverState.HoverSelected)
                return new Color(0, 1.0f, 0.5f, 0.7f);

            if (state == EditorHoverState.Selected)
                return new Color(0, 1.0f, 0, 0.7f);

            return new Color(0, 0, 0, 0);
        }

    }
}
