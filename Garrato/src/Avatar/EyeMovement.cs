using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Avatar
{
    /// <summary>
    /// Points the eye bones at a focus point after animation. focusEffect rises towards 1 while a
    /// focus point is set and falls to 0 after it is cleared.
    /// </summary>
    public class EyeMovement : MonoBehaviour
    {
        public List<Transform> eyes = new List<Transform>();

        [Range(0, 1)]
        public float focusEffect;

        /// <summary>
        /// How fast focusEffect changes, per second.
        /// </summary>
        public float focusSpeed = 4f;

        /// <summary>
        /// Largest eye turn in degrees.
        /// </summary>
        public float maxAngle = 35f;

        private Vector3 focusPoint;
        private bool hasFocusPoint;
        private bool unscaledTime;

        /// <summary>
        /// Use unscaled time, so the eyes keep moving while the game is paused (e.g. in menus).
        /// </summary>
        public void SetUnscaledTime(bool unscaled)
        {
            unscaledTime = unscaled;
        }

        public void SetFocusPoint(Vector3 point)
        {
            focusPoint = point;
            hasFocusPoint = true;
        }

        public void ClearFocusPoint()
        {
            hasFocusPoint = false;
        }

        private void LateUpdate()
        {
            float deltaTime = unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            focusEffect = Mathf.MoveTowards(focusEffect, hasFocusPoint ? 1f : 0f, focusSpeed * deltaTime);
            if (focusEffect <= 0f) return;

            foreach (Transform eye in eyes)
            {
                if (eye == null) continue;
                Vector3 toPoint = focusPoint - eye.position;
                if (toPoint.sqrMagnitude < 0.0001f) continue;
                Quaternion current = eye.rotation;
                Quaternion look = Quaternion.FromToRotation(current * Vector3.forward, toPoint.normalized) * current;
                look = Quaternion.RotateTowards(current, look, maxAngle);
                eye.rotation = Quaternion.Slerp(current, look, focusEffect);
            }
        }
    }
}
