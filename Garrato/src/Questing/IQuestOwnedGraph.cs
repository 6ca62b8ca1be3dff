/*
 * A graph tied to a quest, which can be read and assigned through AttachedQuest.
 */
namespace Garrato.Questing
{
    public interface IQuestOwnedGraph
    {
        QuestData AttachedQuest { get; set; }
    }
}
