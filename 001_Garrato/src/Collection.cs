using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// Something in the scene with a set of variants that can be stepped through or picked at
    /// random (a prop with alternative looks, a group of such props...). Collections nest through
    /// the transform hierarchy: a collection's children are the collections on its direct child
    /// objects.
    /// </summary>
    public abstract class Collection : MonoBehaviour
    {
        /// <summary>
        /// Moves step variants forward (backward when negative).
        /// </summary>
        public abstract void Step(int step);

        /// <summary>
        /// Picks a variant at random.
        /// </summary>
        public abstract void Randomize();

        /// <summary>
        /// The collections on the direct child objects, in hierarchy order.
        /// </summary>
        public List<Collection> GetChildren()
        {
            var children = new List<Collection>();
            foreach (Transform child in transform)
            {
                Collection collection = child.GetComponent<Collection>();
                if (collection != null)
                    children.Add(collection);
            }
            return children;
        }
    }
}
