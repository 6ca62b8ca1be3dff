/*
 * Each frame, spins the object about its own axes at the per-axis degrees-per-second speeds of the
 * enabled axes. It can instead pin the object to a fixed world Euler rotation.
 */
using UnityEngine;

namespace Garrato
{
    public class ObjectRotate : MonoBehaviour
    {
        [Tooltip("Sets a specific rotation globally")]
        public bool alignToGlobalRotation = false;
        public Vector3 globalRotation;

        public bool enableX = false;
        public float speedX = 0;
        public bool enableY = false;
        public float speedY = 0;
        public bool enableZ = false;
        public float speedZ = 0;

        private void Update()
        {
            float x = enableX ? speedX * Time.deltaTime : 0;
            float y = enableY ? speedY * Time.deltaTime : 0;
            float z = enableZ ? speedZ * Time.deltaTime : 0;

            transform.Rotate(new Vector3(x, y, z));

            // Runs after the spin, so when enabled this Euler rotation replaces whatever Rotate
            // just applied, every frame.
            if(alignToGlobalRotation)
            {
                transform.rotation = Quaternion.Euler(globalRotation);
            }
        }
    }
}
