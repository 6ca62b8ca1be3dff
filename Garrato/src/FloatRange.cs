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
        /// The bounds are ints, but are passed to Random.Range as floats, so its float overload is used,
        /// which includes the end and returns fractional values.
        /// </summary>
        public int rangeStart;
        public int rangeEnd;

        float GetRandomValue()
        {
            return Random.Range((float)rangeStart, (float)rangeEnd);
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
