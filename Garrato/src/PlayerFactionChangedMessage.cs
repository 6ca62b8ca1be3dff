/*
 * Empty marker message sent when the player's standing with a faction changes.
 */
using Garrato;
using UnityEngine;

namespace Garrato
{
    [System.Serializable]
    public class PlayerFactionChangedMessage : IMessage
    {
    }
}
