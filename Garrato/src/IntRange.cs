using System;

namespace Garrato
{
    /// <summary>
    /// An inclusive range of whole numbers set in the inspector (spawn counts). Callers pick
    /// within it themselves.
    /// </summary>
    [Serializable]
    public class IntRange
    {
        public int RangeStart;
        public int RangeEnd;

        public IntRange()
        {
        }

        public IntRange(int rangeStart, int rangeEnd)
        {
            RangeStart = rangeStart;
            RangeEnd = rangeEnd;
        }
    }
}
