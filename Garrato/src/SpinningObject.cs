/*
 * Rotates the object about axis at spinSpeed degrees per second, in bursts of spinAmount degrees.
 * A new burst starts once spinDelay seconds have passed since the previous burst began; spinAmount
 * 0 means a single endless spin. Global mode sets the absolute rotation from the total angle spun
 * instead of rotating step by step.
 */
using UnityEngine;

namespace Garrato
{
    public class SpinningObject : MonoBehaviour
    {
        public float spinDelay = 0;
        public float spinAmount;
        public float spinSpeed;
        public Vector3 axis;
        public bool global;

        private bool spinning = false;
        private float spunAmount;
        private float totalSpunAmount;
        private float lastSpin = -1;

        private void Update()
        {
            if (spinning)
            {
                spunAmount += spinSpeed * Time.deltaTime;
                totalSpunAmount += spinSpeed * Time.deltaTime;
                if (spunAmount >= spinAmount && spinAmount != 0)
                {
                    // Turns back by the overshoot before applying the full step below. With amount
                    // 90, speed 100 and 0.5 s frames, the object turns 50, then -10 plus 50,
                    // ending at exactly 90.
                    transform.Rotate(axis * (spinAmount - spunAmount));
                    spinning = false;
                }
                if (global)
                {
                    transform.rotation = Quaternion.Euler(totalSpunAmount * axis);
                }
                else
                {
                    transform.Rotate(axis * spinSpeed * Time.deltaTime);
                }
            }
            if (!spinning)
            {
                // The delay is counted from the start of the previous burst, so a delay shorter
                // than a burst restarts spinning at once. The very first frame starts a burst
                // without rotating.
                if (lastSpin == -1f || lastSpin + spinDelay < Time.time)
                {
                    lastSpin = Time.time;
                    spinning = true;
                    spunAmount = 0;
                }
            }
        }
    }
}
