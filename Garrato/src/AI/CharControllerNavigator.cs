/*
 * Moves a character with Unity's CharacterController. Move and Jump only record intent.
 * FixedUpdate turns that intent into one controller move per physics step: it tests the ground
 * with a small box, adds gravity to a retained velocity while airborne, adds decaying knockback,
 * then applies the summed displacement. Velocity is not read from the controller but estimated
 * from the change in position and smoothed; Teleport resets that estimate. Init must run first,
 * since the enable, physics and movement members use the controller it finds or adds.
 */
using Garrato.Reflection;
using System;
using UnityEngine;
using Garrato.Utility;

namespace Garrato.AI
{
    [CreateAssetMenu(menuName = "Garrato/AI/Navigator/Character Controller")]

    public class CharControllerNavigator : Navigator
    {
        /// <summary>
        /// Optional; when present, its mass scales knockback.
        /// </summary>
        private new Rigidbody rigidbody;
    
        private CharacterController characterController;

        public bool enableControllerPushing = true;

        float speed;
        public override float Speed { get { return this.speed; } set { this.speed = value; } }

        private CharacterBase character;
    
        /// <summary>
        /// Falls back to the global physics gravity when the object has no CharacterBase.
        /// </summary>
        public Vector3 Gravity => character != null ? character.GetGravity() : Physics.gravity;
        public override Vector3 Velocity { get { return velocity; } }
        public override float SlopeLimit { get { return characterController.slopeLimit; } set { characterController.slopeLimit = value; } }
        /// <summary>
        /// Reads the controller's own velocity rather than the smoothed Velocity, so any motion in
        /// the last controller move counts as not stopped.
        /// </summary>
        public override bool IsStopped { get { return (characterController.velocity == Vector3.zero);} }
        public override bool IsGrounded { get { return isGrounded; } }
        public override bool EnableFallDamage { get { return true; }}
        public float groundedRadius = 0.1f;
        public float groundedOffset = 0.01f; //Offsets the grounding point downwards to prevent the player from clipping into the floor
        public float groundedDistance = 0.01f; //Controls the length of the grounded box to make detection more accurate
        Vector3 knockbackImpact = Vector3.zero;
        private bool previouslyGrounded;
        private bool jumping;
        /// <summary>
        /// Persistent velocity in units per second, carried across steps: Jump writes its y,
        /// gravity adds to it in the air, and landing clears y.
        /// </summary>
        Vector3 retainedDeltaMovement;
        Vector3 lastPosition;
        /// <summary>
        /// Smoothed estimate returned by Velocity, updated once per FixedUpdate.
        /// </summary>
        Vector3 velocity;
    
        public override void Init(INavigatorOwner owner, GameObject gameObject)
        {
            base.Init(owner, gameObject);
            characterController = gameObject.GetComponent<CharacterController>();
            if (characterController == null)
                characterController = gameObject.AddComponent<CharacterController>();

            character = gameObject.GetComponent<CharacterBase>();
            rigidbody = gameObject.GetComponent<Rigidbody>();
            // The pusher is added only here, so changing enableControllerPushing after Init has no
            // effect on this object.
            if (enableControllerPushing)
                gameObject.AddComponent<CharacterControllerPusher>();

            gameObject.AddComponent<CharacterControllerEmitter>();
            // Seeds the velocity estimate so the first FixedUpdate does not measure a jump from
            // the origin.
            lastPosition = Transform.position;
        }

        public override void Enable()
        {
            base.Enable();
            characterController.enabled = true;
        }

        public override void Disable()
        {
            base.Disable();
            characterController.enabled = false;
        }

        public override void EnablePhysics()
        {
            characterController.detectCollisions = true;
        }

        public override void DisablePhysics()
        {
            characterController.detectCollisions = false;
        }

        public override void Teleport(Vector3 position)
        {
            gameObject.transform.position = position;
            lastPosition = gameObject.transform.position;
            velocity = Vector3.zero;
            // Without syncing, physics queries and the next controller move would still see the
            // old position until the next simulation step.
            Physics.SyncTransforms();
        }

        Vector3 deltaMovement;
        /// <summary>
        /// Deltas add up until the next FixedUpdate moves the controller and clears them, so
        /// several calls within one step combine.
        /// </summary>
        public override void Move(Vector3 delta)
        {
            deltaMovement += delta;
        }

        bool jumpStart;
        public override void Jump(float amount)
        {
            // Overwrites the vertical velocity rather than adding to it; jumpStart stops the
            // landing check in the next FixedUpdate from cancelling the jump while the character
            // still touches the ground.
            retainedDeltaMovement.y = amount;
            jumpStart = true;
        }

        public override void ClearVerticalAcceleration()
        {
            retainedDeltaMovement.y = 0;
        }
    
        bool isGrounded;

        public override void Knockback(Vector3 direction, float force)
        {
            direction.Normalize();
            float multiplier = RPGBalance.Instance.characterControllerMassMultiplier; //This is the approximate tonnage of the player by default. 
            // Example: a force of 10 against a rigidbody of mass 2 with a multiplier of 5 adds an
            // impulse of 1 along direction. Without a rigidbody the mass counts as 1. Impulses
            // from several calls add up.
            knockbackImpact += direction.normalized * force / (rigidbody ? rigidbody.mass * multiplier : multiplier);
        }
    
        public override void FixedUpdate()
        {
            // While the controller is disabled, movement, gravity and knockback all stop, and
            // queued deltas stay pending.
            if (characterController != null && !characterController.enabled)
            {
                return;
            }

            //Check if the agent is grounded 
            Vector3 grounderPosition = gameObject.transform.position -
                                       new Vector3(0.0f, groundedOffset - (groundedDistance / 2f), 0.0f);
            // CheckBox takes half extents, so with the defaults the box is 0.2 wide and 0.02 tall,
            // centred 0.005 below the pivot and reaching 0.015 beneath it.
            Vector3 grounderSize = new Vector3(groundedRadius, groundedDistance, groundedRadius);
            
            isGrounded = Physics.CheckBox(grounderPosition, grounderSize, Quaternion.identity, GarratoGame.GetStaticLayers(), QueryTriggerInteraction.Ignore);

            //Visualize the grounding point
            DebugExtension.DebugBounds(new Bounds(grounderPosition, grounderSize), 0.1f, true);

            // Landing clears leftover falling speed once, on the first grounded step; this is
            // skipped on the step right after Jump.
            if  (!previouslyGrounded && IsGrounded && !jumpStart)
            {
                jumping = false;
                retainedDeltaMovement.y = 0;
            }

            previouslyGrounded = IsGrounded;
            // jumpStart guards only a single step.
            jumpStart = false;
        
            //Apply gravity while they are not grounded
            if (!IsGrounded)
                retainedDeltaMovement += Gravity * Time.fixedDeltaTime;

            //Move the character
            deltaMovement += retainedDeltaMovement * Time.fixedDeltaTime;

            // Knockback below 0.2 is ignored for movement but still decays.
            if (knockbackImpact.magnitude > 0.2f)
                deltaMovement += knockbackImpact * Time.fixedDeltaTime;

            // Exponential decay: each step moves the impulse toward zero by the fraction
            // characterControllerKnockbackLerp times fixedDeltaTime; for example, 10 times 0.02
            // removes 20% per step.
            knockbackImpact = Vector3.Lerp(knockbackImpact, Vector3.zero, RPGBalance.Instance.characterControllerKnockbackLerp * Time.fixedDeltaTime);
            characterController.Move(deltaMovement);
            deltaMovement = Vector3.zero;
            // The guard avoids dividing by zero when the fixed time step is zero.
            Vector3 immediateVelocity = Time.fixedDeltaTime == 0 ? Vector3.zero : (gameObject.transform.position - lastPosition) / Time.fixedDeltaTime;

            // Each step closes 7% of the gap to the measured velocity, which smooths out
            // single-step spikes.
            velocity = Vector3.Lerp(velocity, immediateVelocity, 0.07f);
            lastPosition = gameObject.transform.position;
        }
    }
}
