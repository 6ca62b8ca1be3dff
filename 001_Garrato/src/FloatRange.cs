using UnityEngine;

namespace Garrato
{
    public class FloatRangeAttribute : PropertyAttribute
    {
        public float MinLimit, MaxLimit;

        public FloatRangeAttribute(float minLimit, float maxLimit)
        {
            this.MinLimit = minLimit;
            this.MaxLimit = maxLimit;
        }
    }

    [System.Serializable]
    public class FloatRange
    {
        /// <summary>
        /// The bounds are ints, so Random.Range uses its int overload, which excludes the end, and
        /// returns whole numbers.
        /// </summary>
        public int rangeStart;
        public int rangeEnd;

        float GetRandomValue()
        {
            return Random.Range(rangeStart, rangeEnd);
        }

        /// <summary>
        /// Each conversion to float rolls a new random value.
        /// </summary>
        public static implicit operator float(FloatRange d)
        {
            return d.GetRandomValue();
        }
    }
}
