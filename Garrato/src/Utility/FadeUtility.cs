namespace Garrato.Utility
{
    /// <summary>
    /// Holder of shared fading helpers, imported with "using static" by the UI screens that fade
    /// their parts in; the fading itself is done by FaderUI.
    /// </summary>
    public static class FadeUtility
    {
    }
}
