namespace Garrato
{
    /// <summary>
    /// Marks a type as a message of the typed bus: MessagingSystem keys its listeners by it.
    /// </summary>
    public interface IMessage
    {
    }
}
