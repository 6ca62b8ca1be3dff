/*
 * Marks an item's anchor point and size for particle enchantment effects to read, and draws that
 * size as a wire cube when selected in the editor.
 */
using UnityEngine;

namespace Garrato.Item
{
    public class GenericEnchantmentEffectItemComponent : MonoBehaviour
    {
        public Transform genericTransform;
        public float genericSize;
        private void OnDrawGizmosSelected()
        {
            if(genericTransform != null)
            {
                Gizmos.DrawWireCube(genericTransform.position, new Vector3(genericSize, genericSize, genericSize));
            }
        }
    }
}
