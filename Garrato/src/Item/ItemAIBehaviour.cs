namespace Garrato.Item
{
    using UnityEngine;

    /// <summary>
    /// Defines how AI behaves when using items. Used when AI is using weapons, food, etc.
    /// </summary>
    public class ItemAIBehaviour : ScriptableObject
    {

    }
}
