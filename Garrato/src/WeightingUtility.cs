using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// Weighted random choice.
    /// </summary>
    public static class WeightingUtility
    {
        /// <summary>
        /// Picks an index of <paramref name="weights"/> with a chance proportional to its weight, so
        /// weights 1, 3 give index 1 three times as often as index 0. Negative weights count as zero.
        /// Returns -1 when there is nothing to choose from (no weights, or all zero).
        /// </summary>
        public static int GetRandomWeightedValue(float[] weights)
        {
            if (weights == null || weights.Length == 0) return -1;

            float total = 0f;
            foreach (float weight in weights)
            {
                if (weight > 0f) total += weight;
            }
            if (total <= 0f) return -1;

            float roll = Random.value * total;
            int last = -1;
            for (int i = 0; i < weights.Length; i++)
            {
                if (weights[i] <= 0f) continue;
                last = i;
                if (roll < weights[i]) return i;
                roll -= weights[i];
            }
            // Rounding can leave the roll just past the end; the last weighted entry takes it.
            return last;
        }

        public static int GetRandomWeightedValue(int[] weights)
        {
            return GetRandomWeightedValue(System.Array.ConvertAll(weights, weight => (float)weight));
        }
    }
}
