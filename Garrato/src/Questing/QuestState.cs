/*
 * Quest progress: unstarted is zero and the default, followed by started, succeeded and failed.
 */
namespace Garrato.Questing
{
    public enum QuestState
    {
        unstarted, started, succeeded, failed
    }
}
