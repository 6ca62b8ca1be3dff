/*
 * Empty class with no members; it only imports namespaces.
 */
using Garrato;
using UnityEngine;
using Sirenix.Utilities; // Odin Utility
using Sirenix.Serialization;
using Sirenix.OdinInspector;
using Garrato.Sky;

namespace Garrato
{
    public class PlayerDebugItemsUtility
    {

    }
}
