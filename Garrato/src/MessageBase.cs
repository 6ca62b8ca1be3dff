/*
 * Declares an empty base class that message types such as the tester's TestMessage extend.
 */
using UnityEngine;

namespace Garrato
{
    public class MessageBase
    {
        
    }
}
