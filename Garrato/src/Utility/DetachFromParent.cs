/*
 * Unparents this object on Awake, keeping its world position and rotation.
 */
using UnityEngine;

namespace Garrato.Utility
{
    public class DetachFromParent : MonoBehaviour
    {
        void Awake()
        {
            transform.SetParent(null);
        }
    }
}
