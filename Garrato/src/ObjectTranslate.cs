/*
 * Each frame, moves the object by per-axis speeds in units per second for the enabled axes.
 */
using UnityEngine;

namespace Garrato
{
    public class ObjectTranslate : MonoBehaviour
    {
        public bool enableX = false;
        public float speedX = 0;
        public bool enableY = false;
        public float speedY = 0;
        public bool enableZ = false;
        public float speedZ = 0;

        /// <summary>
        /// With Space.Self the axes turn with the object's rotation; with Space.World they stay
        /// fixed.
        /// </summary>
        public Space space = Space.World;

        private void Update()
        {
            float x = enableX ? speedX * Time.deltaTime : 0;
            float y = enableY ? speedY * Time.deltaTime : 0;
            float z = enableZ ? speedZ * Time.deltaTime : 0;

            transform.Translate(new Vector3(x, y, z), space);
        }
    }
}
