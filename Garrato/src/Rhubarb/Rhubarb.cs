using System;
using System.Globalization;

namespace Garrato.Rhubarb
{
    /// <summary>
    /// Reads and writes the lines of Rhubarb lip-sync tracks: a time in seconds with two decimals,
    /// a tab, then the mouth shape letter ("1.50\tB"). Times are kept as frames of 0.01 seconds, so
    /// "1.50" is frame 150.
    /// </summary>
    public static class Rhubarb
    {
        /// <summary>
        /// The frame for a time in seconds, rounded to the nearest frame; 0 when the text is not a number.
        /// </summary>
        public static int StringToFrame(string text)
        {
            double seconds;
            if (!double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                return 0;
            return (int)Math.Round(seconds * 100.0);
        }

        /// <summary>
        /// The time of <paramref name="frame"/> in seconds, written with two decimals.
        /// </summary>
        public static string FrameToString(int frame)
        {
            return (frame / 100.0).ToString("0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The mouth shape named by a letter (either case); X, the rest shape, for anything else.
        /// </summary>
        public static MouthShape GetPhonemeType(string name)
        {
            MouthShape shape;
            if (name != null && name.Trim().Length == 1 &&
                Enum.TryParse(name.Trim().ToUpperInvariant(), out shape) && Enum.IsDefined(typeof(MouthShape), shape))
                return shape;
            return MouthShape.X;
        }

        /// <summary>
        /// The letter of a mouth shape.
        /// </summary>
        public static string GetPhonemeName(MouthShape shape)
        {
            return shape.ToString();
        }
    }
}
