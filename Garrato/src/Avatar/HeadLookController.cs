using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Avatar
{
    /// <summary>
    /// Turns a chain of bones (e.g. spine, neck, head) towards a target after animation. effect
    /// blends between the animated pose (0) and full look-at (1) and is faded by FadeIn/FadeOut.
    /// </summary>
    public class HeadLookController : MonoBehaviour
    {
        [Serializable]
        public class LookSegment
        {
            public Transform bone;
            [Range(0, 1)]
            public float weight = 1f;
            /// <summary>
            /// Largest turn, in degrees, this bone makes towards the target.
            /// </summary>
            public float maxAngle = 60f;
        }

        public List<LookSegment> segments = new List<LookSegment>();

        /// <summary>
        /// World position to look at.
        /// </summary>
        public Vector3 target;

        [Range(0, 1)]
        public float effect = 1f;

        private float fadeTarget = -1f;
        private float fadeSpeed;

        /// <summary>
        /// Raises effect to 1 at speed per second.
        /// </summary>
        public void FadeIn(float speed)
        {
            fadeTarget = 1f;
            fadeSpeed = speed;
        }

        /// <summary>
        /// Lowers effect to 0 at speed per second.
        /// </summary>
        public void FadeOut(float speed)
        {
            fadeTarget = 0f;
            fadeSpeed = speed;
        }

        private void LateUpdate()
        {
            if (fadeTarget >= 0f)
            {
                effect = fadeSpeed > 0f ? Mathf.MoveTowards(effect, fadeTarget, fadeSpeed * Time.deltaTime) : fadeTarget;
                if (effect == fadeTarget) fadeTarget = -1f;
            }

            if (effect <= 0f) return;

            foreach (LookSegment segment in segments)
            {
                if (segment.bone == null) continue;
                Vector3 toTarget = target - segment.bone.position;
                if (toTarget.sqrMagnitude < 0.0001f) continue;

                Quaternion current = segment.bone.rotation;
                Quaternion look = Quaternion.FromToRotation(current * Vector3.forward, toTarget.normalized) * current;
                look = Quaternion.RotateTowards(current, look, segment.maxAngle);
                segment.bone.rotation = Quaternion.Slerp(current, look, effect * segment.weight);
            }
        }
    }
}
