using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Avatar
{
    /// <summary>
    /// Bends the upper body after animation so the aim bone (the bow or spell hand's reference,
    /// usually the chest) points along the character's aim direction, which includes the vertical
    /// aim angle that the animation itself does not show. effect blends between the animated pose
    /// (0) and full aim (1); the avatar fades it in while an aiming item is drawn.
    /// </summary>
    public class AimController : MonoBehaviour
    {
        [Serializable]
        public class AimSegment
        {
            public Transform bone;
            /// <summary>
            /// Share of the correction this bone takes; the shares of all segments are applied
            /// one after another, so they need not add up to 1.
            /// </summary>
            [Range(0, 1)]
            public float weight = 0.5f;
            /// <summary>
            /// Largest turn, in degrees, this bone makes.
            /// </summary>
            public float maxAngle = 45f;
        }

        [Tooltip("Bone whose forward axis should follow the aim direction")]
        public Transform aimBone;
        [Tooltip("Bones turned to get there, from the hips upward")]
        public List<AimSegment> segments = new List<AimSegment>();

        [Range(0, 1)]
        public float effect = 0f;

        /// <summary>
        /// When set, the aim direction; otherwise it is read from the character that owns the
        /// avatar.
        /// </summary>
        [NonSerialized]
        public Vector3? aimDirectionOverride;

        private float fadeTarget = -1f;
        private float fadeSpeed;
        private CharacterBase character;

        /// <summary>
        /// Raises effect to 1 at speed per second (at once for a speed of 0 or less).
        /// </summary>
        public void FadeIn(float speed)
        {
            fadeTarget = 1f;
            fadeSpeed = speed;
        }

        /// <summary>
        /// Lowers effect to 0 at speed per second (at once for a speed of 0 or less).
        /// </summary>
        public void FadeOut(float speed)
        {
            fadeTarget = 0f;
            fadeSpeed = speed;
        }

        public Vector3 GetAimDirection()
        {
            if (aimDirectionOverride.HasValue)
                return aimDirectionOverride.Value;
            if (character == null)
                character = GetComponentInParent<CharacterBase>();
            return character != null ? character.GetAimDirection() : transform.forward;
        }

        private void LateUpdate()
        {
            if (fadeTarget >= 0f)
            {
                effect = fadeSpeed > 0f ? Mathf.MoveTowards(effect, fadeTarget, fadeSpeed * Time.deltaTime) : fadeTarget;
                if (effect == fadeTarget) fadeTarget = -1f;
            }

            if (effect <= 0f || aimBone == null) return;

            Vector3 aimDirection = GetAimDirection();
            if (aimDirection.sqrMagnitude < 0.0001f) return;
            aimDirection.Normalize();

            foreach (AimSegment segment in segments)
            {
                if (segment.bone == null) continue;

                // The remaining error is measured again after each bone has turned.
                Quaternion correction = Quaternion.FromToRotation(aimBone.forward, aimDirection);
                Quaternion current = segment.bone.rotation;
                Quaternion target = Quaternion.RotateTowards(current, correction * current, segment.maxAngle);
                segment.bone.rotation = Quaternion.Slerp(current, target, effect * segment.weight);
            }
        }
    }
}
