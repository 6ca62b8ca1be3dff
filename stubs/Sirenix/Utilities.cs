// Stand-in for Sirenix.Utilities: the string helpers the game calls.
namespace Sirenix.Utilities
{
    public static class StringExtensions
    {
        /// <summary>True when the string is null, empty or only white space.</summary>
        public static bool IsNullOrWhitespace(this string str)
        {
            return string.IsNullOrWhiteSpace(str);
        }
    }
}
