/*
 * Forwards Unity's trigger and collision callbacks, plus character controller hits received
 * through ICharacterControllerDetector, to public delegate fields. Each callback passes its
 * argument straight through and does nothing when no delegate is assigned.
 */
using System;
using UnityEngine;

namespace Garrato.Utility
{
    public class CollisionHook : MonoBehaviour, ICharacterControllerDetector
    {
        /// <summary>
        /// These are plain delegate fields rather than events, so assigning with = replaces every
        /// earlier subscriber while += adds one.
        /// </summary>
        public System.Action<Collision> OnCollisionEnterHook;
        public System.Action<Collision> OnCollisionExitHook;
        public System.Action<Collider> OnTriggerEnterHook;
        public System.Action<Collider> OnTriggerExitHook;
        public System.Action<ControllerColliderHit> OnControllerColliderHitHook;

        private void OnTriggerEnter(Collider collision)
        {
            this.OnTriggerEnterHook?.Invoke(collision);
        }

        private void OnTriggerExit(Collider collision)
        {
            this.OnTriggerExitHook?.Invoke(collision);
        }

        private void OnCollisionEnter(Collision collision)
        {
            this.OnCollisionEnterHook?.Invoke(collision);
        }

        private void OnCollisionExit(Collision collision)
        {
            this.OnCollisionExitHook?.Invoke(collision);
        }

        /// <summary>
        /// Explicit interface implementation, so this is reachable only through an
        /// ICharacterControllerDetector reference.
        /// </summary>
        void ICharacterControllerDetector.CharacterControllerHit(ControllerColliderHit hit)
        {
            OnControllerColliderHitHook?.Invoke(hit);
        }
    }
}
