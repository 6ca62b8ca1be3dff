using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// A set of variations that can be stepped through or picked at random; groups pass both on to
    /// the collections on their child objects.
    /// </summary>
    public abstract class Collection : MonoBehaviour
    {
        public abstract void Step(int step);

        public abstract void Randomize();

        /// <summary>
        /// The collections on the direct child objects, in sibling order.
        /// </summary>
        public List<Collection> GetChildren()
        {
            List<Collection> children = new List<Collection>();
            for (int i = 0; i < transform.childCount; i++)
            {
                Collection child = transform.GetChild(i).GetComponent<Collection>();
                if (child != null)
                {
                    children.Add(child);
                }
            }
            return children;
        }
    }
}
