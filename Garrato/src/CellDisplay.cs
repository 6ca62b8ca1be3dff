/*
 * Stores a serialized 2D offset and base scale for a cell display; it has no behavior of its own.
 */
using UnityEngine;
using Garrato.Utility;

namespace Garrato
{
    public class CellDisplay : MonoBehaviour
    {
        [SerializeField]
        private Vector2 offset = Vector3.zero;
        [SerializeField]
        private Vector2 baseScale = Vector3.one;
    }
}
