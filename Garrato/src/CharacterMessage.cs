/*
 * Declares an empty message type that implements IMessage and adds no data.
 */
using UnityEngine;

namespace Garrato
{
    public class CharacterMessage : IMessage
    {
        
    }
}
