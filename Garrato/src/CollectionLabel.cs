/*
 * Inspector data: label text, position offset and color for a collection.
 */
using UnityEngine;

namespace Garrato
{

    public class CollectionLabel : MonoBehaviour
    {
        public string label = "Label";
        public Vector3 offset;
        public Color labelColor = Color.white;
    }
}
