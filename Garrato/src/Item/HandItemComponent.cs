/*
 * Base component that holds the character and hand item it belongs to. Init sets them directly. A
 * component enabled before Init copies them from the nearest initialized HandItemComponent above
 * it, so this only works if an ancestor was initialized first.
 */
using UnityEngine;

namespace Garrato.Item
{
    public class HandItemComponent : MonoBehaviour
    {
        public CharacterBase character;
        public HandItem handItem;
        /// <summary>
        /// This field is not serialized, so an instantiated copy starts uninitialized and searches
        /// its parents again.
        /// </summary>
        [System.NonSerialized] public bool isInitialized;

        public virtual void Init(CharacterBase character, HandItem handItem)
        {
            this.character = character;
            this.handItem = handItem;
            isInitialized = true;
        }

        protected virtual void OnEnable()
        {
            if (isInitialized)
            {
                return;
            }

            if (transform.parent != null)
            {
                HandItemComponent parentComponent = transform.parent.GetComponentInParent<HandItemComponent>();
                if (parentComponent != null && parentComponent != this && parentComponent.isInitialized)
                {
                    Init(parentComponent.character, parentComponent.handItem);
                }
            }
        }
    }
}
