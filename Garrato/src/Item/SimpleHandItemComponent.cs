/*
 * Connects a hand item component to the hand state handler that is current on its character at
 * Init. It subscribes to the character's death event and to the events of each handler type the
 * handler matches. Each event forwards to an empty virtual hook for subclasses to override.
 * Subscriptions are removed on death or destroy.
 */
using Garrato.Animation;
using UnityEngine;

namespace Garrato.Item
{
	/// <summary>
	/// This is a basic item handler for most item components that need to attach to animation and damage events.
	/// Components might be: melee damage box, light sources, fx, etc.
	/// Simple are things like timing sounds, smoke, or particles to the animation.
	/// Use this class as a base for more complex components.
	/// </summary>
	public class SimpleHandItemComponent : HandItemComponent
	{
		/// <summary>
		/// Each field is non-null only when the handler current at Init is of that type; a handler
		/// matching several types fills several fields.
		/// </summary>
		protected ItemHandStateHandler handStateHandler;
		protected AimingItemHandStateHandler aimingStateHandler;
		protected AttackingItemHandStateHandler attackingStateHandler;

		protected virtual void OnDestroy()
		{
			UnRegisterEvents();
		}

		/// <summary>
		/// With a null character, base.Init still runs but no handler is cached and no event is
		/// subscribed.
		/// </summary>
		public override void Init(CharacterBase character, HandItem handItem)
		{
			base.Init(character, handItem);

			if (character == null)
				return;

			// Handlers are cached once here, so a later change of the character's current handler
			// is not followed.
			this.handStateHandler = character.CurrentHandStateHandler as ItemHandStateHandler;
			this.aimingStateHandler = character.CurrentHandStateHandler as AimingItemHandStateHandler;
			this.attackingStateHandler = character.CurrentHandStateHandler as AttackingItemHandStateHandler;

			if (this.handStateHandler != null)
			{
				this.handStateHandler.OnSheathCompletedEvent += OnSheathComplete;
				this.handStateHandler.OnUnsheathEvent += OnUnSheathComplete;
			}
			if (this.aimingStateHandler != null)
			{
				this.aimingStateHandler.OnAimStartEvent += OnAimStart;
				this.aimingStateHandler.OnAimStopEvent += OnAimEnd;
				this.aimingStateHandler.OnAttackCompleteEvent += OnAttackComplete;
				this.aimingStateHandler.OnAttackTriggerEvent += OnAttackTrigger;
				this.aimingStateHandler.OnAttackStartEvent += OnAttackStart;
			}

			if (this.attackingStateHandler != null)
			{
				// Hold start and stop reuse the aim hooks, so subclasses handle aiming and holding
				// in one place.
				this.attackingStateHandler.OnHoldStartEvent += OnAimStart;
				this.attackingStateHandler.OnHoldStopEvent += OnAimEnd;
				this.attackingStateHandler.OnAttackCompleteEvent += OnAttackComplete;
				this.attackingStateHandler.OnAttackTriggerEvent += OnAttackTrigger;
				this.attackingStateHandler.OnAttackStartEvent += OnAttackStart;
				this.attackingStateHandler.OnDamageStartEvent += OnDamageStart;
				this.attackingStateHandler.OnDamageStopEvent += OnDamageStop;
			}

			character.OnDeathEvent += OnDeath;
		}

		/// <summary>
		/// Removing a handler that is not subscribed does nothing in C#, so a second call after
		/// death and then destroy removes nothing more.
		/// </summary>
		protected virtual void UnRegisterEvents()
		{
			if (character != null)
				character.OnDeathEvent -= OnDeath;

			if (this.handStateHandler != null)
			{
				this.handStateHandler.OnSheathCompletedEvent -= OnSheathComplete;
				this.handStateHandler.OnUnsheathEvent -= OnUnSheathComplete;
			}

			if (this.aimingStateHandler != null)
			{
				this.aimingStateHandler.OnAimStartEvent -= OnAimStart;
				this.aimingStateHandler.OnAimStopEvent -= OnAimEnd;
				this.aimingStateHandler.OnAttackCompleteEvent -= OnAttackComplete;
				this.aimingStateHandler.OnAttackTriggerEvent -= OnAttackTrigger;
				this.aimingStateHandler.OnAttackStartEvent -= OnAttackStart;
			}

			if (this.attackingStateHandler != null)
			{
				this.attackingStateHandler.OnHoldStartEvent -= OnAimStart;
				this.attackingStateHandler.OnHoldStopEvent -= OnAimEnd;
				this.attackingStateHandler.OnAttackCompleteEvent -= OnAttackComplete;
				this.attackingStateHandler.OnAttackTriggerEvent -= OnAttackTrigger;
				this.attackingStateHandler.OnAttackStartEvent -= OnAttackStart;
				this.attackingStateHandler.OnDamageStartEvent -= OnDamageStart;
				this.attackingStateHandler.OnDamageStopEvent -= OnDamageStop;
			}
		}

		protected virtual void OnSheathComplete()
		{
		}

		protected virtual void OnUnSheathComplete()
		{
		}

		protected virtual void OnDamageStart()
		{
		}

		protected virtual void OnDamageStop()
		{
		}

		protected virtual void OnAimStart()
		{
		}

		protected virtual void OnAimEnd(bool attackSuccess)
		{
		}

		protected virtual void OnAttackComplete()
		{
		}

		/// <summary>
		/// Forwards to the overridable overload with hardAttack false; subclasses override that
		/// overload rather than this non-virtual one.
		/// </summary>
		protected void OnAttackTrigger()
		{
			OnAttackTrigger(false);
		}

		protected virtual void OnAttackStart()
		{
		}

		protected virtual void OnAttackTrigger(bool hardAttack)
		{
		}

		/// <summary>
		/// Unsubscribing on death stops the dead character's handlers from driving this component;
		/// an override that skips base keeps the subscriptions.
		/// </summary>
		protected virtual void OnDeath(DamageContext context)
		{
			UnRegisterEvents();
		}
	}
}
