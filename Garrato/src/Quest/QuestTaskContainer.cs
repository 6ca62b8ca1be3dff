namespace Garrato.Quest
{
    /// <summary>
    /// Holder of shared quest task helpers, imported with "using static" by the time nodes.
    /// </summary>
    public static class QuestTaskContainer
    {
    }
}
