/*
 * Empty asset type whose instances act as event identifiers, compared with == in element
 * reactions.
 */
using UnityEngine;

namespace Garrato
{
    namespace ChemistryEngine
    {
        [CreateAssetMenu(menuName = "Garrato/ChemistryEngine/ReactorEvent")]
        public class ReactorEvent : ScriptableObject
        {
            
        }
    }
}
