/*
 * Base behaviour for an object that shows an item on a character; Init stores the owning character
 * and item for subclasses, which may override it.
 */
using Garrato.Item;
using UnityEngine;

namespace Garrato
{
    public class AvatarObject : MonoBehaviour
    {
        protected CharacterBase owningCharacter;
        protected BaseItem item;

        public virtual void Init(CharacterBase owningCharacter, BaseItem item)
        {
            this.owningCharacter = owningCharacter;
            this.item = item;
        }
    }
}
