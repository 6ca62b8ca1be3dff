/*
 * Attachment hooks for carried items, valued from ShortSwordHook = 0 to HipLanternHook = 6.
 */
namespace Garrato.Item
{
    public enum ItemHook
    {
        ShortSwordHook, LongSwordHook, BowHook, AxeHook, QuiverHook, SlateHook, HipLanternHook
    }
}
