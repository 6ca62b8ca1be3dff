/*
 * One-handed or two-handed; OneHand is the default value.
 */
namespace Garrato.Item
{
    public enum HandType
    {
        OneHand, TwoHand
    }
}
