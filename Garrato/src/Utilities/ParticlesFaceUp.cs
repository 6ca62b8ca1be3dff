/*
 * Every frame, removes this object's pitch and roll and keeps only its yaw, so it stays upright.
 */
using UnityEngine;

namespace Garrato.Utilities
{
    public class ParticlesFaceUp : MonoBehaviour
    {
        void Update()
        {
            Vector3 currentRotation = transform.rotation.eulerAngles;
            transform.rotation = Quaternion.Euler(0, currentRotation.y, 0);
        }
    }
}
