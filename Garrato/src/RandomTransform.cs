/*
 * On wake, randomizes the local transform between the min and max settings. Scale is multiplied
 * into the existing scale, while position and rotation are replaced outright.
 */
using System;
using UnityEngine;

namespace Garrato
{
    public class RandomTransform : MonoBehaviour
    {
        [SerializeField]
        private Vector3 maxOffset;
        [SerializeField]
        private Vector3 minOffset;
        [SerializeField]
        private Vector3 maxScale = Vector3.one;
        [SerializeField]
        private Vector3 minScale = Vector3.one;
        [SerializeField]
        private Vector3 maxRotation;
        [SerializeField]
        private Vector3 minRotation;

        private void Awake()
        {
            // A single random t serves all three axes, so the scale moves along the line from min
            // to max; min (1,1,1), max (2,3,1) and t 0.5 give (1.5,2,1). Scale, offset and
            // rotation each take their own separate draw.
            Vector3 scale = Vector3.Lerp(minScale, maxScale, UnityEngine.Random.value);
            transform.localScale = new Vector3(transform.localScale.x * scale.x, transform.localScale.y * scale.y, transform.localScale.z * scale.z);
            transform.localPosition = Vector3.Lerp(minOffset, maxOffset, UnityEngine.Random.value);
            transform.localRotation = Quaternion.Euler(Vector3.Lerp(minRotation, maxRotation, UnityEngine.Random.value));
        }
    }
}
