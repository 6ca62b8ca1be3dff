/*
 * An AIMessage subtype holding a container, pickup, stolen item and count.
 */
namespace Garrato
{
    public class StealAIMessage : AIMessage
    {
        public Container container;
        public ItemPickup itemPickup;
        public Garrato.Item.BaseItem stolenItem;
        public int count = 1; // Default to 1
    }
}
