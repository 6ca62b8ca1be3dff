using UnityEngine;

namespace Garrato.Utility
{
    /// <summary>
    /// Distinct colours for numbered things (debug layers, groups), the same colour for the same
    /// number every time.
    /// </summary>
    public static class RandomColorGenerator
    {
        // Stepping the hue by the golden ratio keeps neighbouring indices far apart on the colour wheel.
        private const float GoldenRatio = 0.618033988749895f;

        /// <summary>
        /// A bright, saturated colour for <paramref name="index"/>.
        /// </summary>
        public static Color IntToColor(int index)
        {
            float hue = Mathf.Repeat(index * GoldenRatio, 1f);
            // Alternating brightness and saturation separates indices whose hues end up close.
            float saturation = index % 2 == 0 ? 0.85f : 0.65f;
            float value = index % 3 == 0 ? 1f : 0.85f;
            Color color = Color.HSVToRGB(hue, saturation, value);
            color.a = 1f;
            return color;
        }
    }
}
