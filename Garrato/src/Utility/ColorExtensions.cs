using UnityEngine;

namespace Garrato.Utility
{
    public static class ColorExtensions
    {
        /// <summary>
        /// The same colour with the given alpha.
        /// </summary>
        public static Color WithAlpha(this Color color, float alpha)
        {
            color.a = alpha;
            return color;
        }
    }
}
