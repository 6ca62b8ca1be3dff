/*
 * Asset holding a single spell effect, creatable from the asset menu.
 */
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

namespace Garrato
{
    [CreateAssetMenu(menuName = "Garrato/Item/Spell Container")]
    public class SpellContainer : ScriptableObject
    {
        public SpellEffect effect;
    }
}
