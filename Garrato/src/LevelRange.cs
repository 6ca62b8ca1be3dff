/*
 * Maps a level to a value by linear interpolation between ascending level breakpoints. Below the
 * range it returns the first value, and at or above the last level it returns the last value.
 * GetInt rounds but still returns a float.
 */
using System;
using UnityEngine;

namespace Garrato {
    [Serializable]
    public class LevelRange {
        [SerializeField]
        private int[] levels;

        [SerializeField]
        private float[] values;

        public LevelRange(int[] levels, float[] values) {
            this.levels = levels;
            this.values = values;
        }

        public float GetInt(int x) {
            return Mathf.RoundToInt(GetFloat(x));
        }

        /// <summary>
        /// Example: levels {1, 10} and values {5, 50} at level 4 give t = 3/9, so 5 + 45 × 0.333 =
        /// 20.
        /// </summary>
        public float GetFloat(int level) {
            if (levels.Length == 0) return 0;

            if (level < levels[0] || levels.Length == 1) return values[0];
            
            for (int i = 0; i < levels.Length - 1; i++) {
                if (level >= levels[i] && level < levels[i + 1]) {
                    return Mathf.Lerp(values[i], values[i + 1], (float)(level - levels[i]) / (levels[i + 1] - levels[i]));
                }
            }

            return values[levels.Length - 1];
        }
    }
}
