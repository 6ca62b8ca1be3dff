/*
 * Defines the base navigator asset, whose virtual members supply do-nothing or fixed defaults for
 * concrete navigators to override, plus the NavigatorHit result type. Init stores the controlled
 * GameObject and Transform reads from it, so Init must run before any member that uses Transform.
 * The path-sampling overloads fall back to the position samplers, and the async variants finish
 * synchronously.
 */
using UnityEngine;
using System;

namespace Garrato.AI
{
    public class Navigator : ScriptableObject
    {
        public bool IsEnabled => isEnabled;

        public virtual float Speed { get; set; }
        public virtual float SlopeLimit { get; set; }
        public virtual Vector3 Velocity { get; }
        public virtual float StoppingDistance { get; set; }
        /// <summary>
        /// Fixed at false in the base; only an override can turn it on.
        /// </summary>
        public virtual bool EnableFallDamage { get => false; }
        public virtual bool IsStopped { get;set; }
        public virtual bool IsGrounded { get; }
        public virtual bool UpdateRotation { get; set; }
        public virtual float RemainingDistance { get; }
        public virtual Vector3 Destination { get; }
        public virtual bool SlowWhenNotFacingTarget { get; set; }
        public virtual bool CanNavigate => true;

        /// <summary>
        /// Set only by Init; Transform and the default Teleport both read it.
        /// </summary>
        protected GameObject gameObject;
        /// <summary>
        /// The base Init does not assign this field.
        /// </summary>
        protected INavigatorOwner owner;
        protected bool isEnabled = true;

        public Transform Transform => gameObject.transform;

        /// <summary>
        /// FishNavigator's Init skips creating a Rigidbody when the owner reports None.
        /// </summary>
        public enum NavigatorPhysicsType
        {
            None,
            RigidBody,
            CharacterController
        }

        public virtual void Init(INavigatorOwner owner, GameObject gameObject)
        {
            this.gameObject = gameObject;
        }

        public virtual void ClearVerticalAcceleration()
        {

        }

        public virtual void Knockback(Vector3 direction, float force)
        {

        }

        public virtual void Update()
        {

        }

        public virtual void FixedUpdate()
        {

        }

        public virtual void EnablePhysics()
        {

        }

        public virtual void DisablePhysics()
        {

        }

        public virtual void Enable()
        {
            this.isEnabled = true;
        }

        public virtual void Disable()
        {
            // ANDing with false always clears the flag, the same as assigning false.
            this.isEnabled &= false;
        }

        public virtual void Destroy()
        {

        }

        public virtual void Teleport(Vector3 position)
        {
            Transform.position = position;
        }

        /// <summary>
        /// The default rejects every sample and leaves hit null, so callers must check the return
        /// value before reading hit.
        /// </summary>
        public virtual bool SamplePosition(Vector3 position, float maxPosition, out NavigatorHit hit)
        {
            hit = null;
            return false;
        }

        public virtual bool SamplePosition(Vector3 position, float minPosition, float maxPosition, out NavigatorHit hit)
        {
            hit = null;
            return false;
        }

        /// <summary>
        /// allowPartial and overrideCurrentPosition are dropped; the call reduces to SamplePosition
        /// with the same point and range.
        /// </summary>
        public virtual bool SamplePath(Vector3 position, float maxPosition, out NavigatorHit hit, bool allowPartial = false, Vector3? overrideCurrentPosition = null)
        {
            return SamplePosition(position, maxPosition, out hit);
        }

        /// <summary>
        /// Forwards to the two-range SamplePosition, which returns false with a null hit unless
        /// overridden.
        /// </summary>
        public virtual bool SamplePath(Vector3 position, float minPosition, float maxPosition, out NavigatorHit hit, bool allowPartial = false, Vector3? overrideCurrentPosition = null)
        {
            return SamplePosition(position, minPosition, maxPosition, out hit);
        }

        /// <summary>
        /// Runs the sample synchronously and invokes onComplete before returning. A null callback
        /// is allowed, and the result is then discarded.
        /// </summary>
        public virtual void SamplePathAsync(Vector3 position, float maxPosition, Action<bool, NavigatorHit> onComplete, bool allowPartial = false)
        {
            NavigatorHit hit = null;
            bool success = SamplePath(position, maxPosition, out hit, allowPartial);
            onComplete?.Invoke(success, hit);
        }

        public virtual void SamplePathAsync(Vector3 position, float minPosition, float maxPosition, Action<bool, NavigatorHit> onComplete, bool allowPartial = false)
        {
            NavigatorHit hit = null;
            bool success = SamplePath(position, minPosition, maxPosition, out hit, allowPartial);
            onComplete?.Invoke(success, hit);
        }

        public virtual void SetDestination(Vector3 destination)
        {

        }

        public virtual void Move(Vector3 delta)
        {

        }

        public virtual void Jump(float amount)
        {

        }

        /// <summary>
        /// Draw only on update, gets cleared the following frame
        /// </summary>
        public virtual void DrawRuntimeGizmos()
        {
        }

        public virtual void DrawDearDebugger()
        {
        }
    }

    /// <summary>
    /// In the shown overrides, distance is measured from the navigator's Transform to position.
    /// </summary>
    public class NavigatorHit
    {
        public Vector3 position;
        public float distance;
    }
}
