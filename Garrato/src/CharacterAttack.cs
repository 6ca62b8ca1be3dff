/*
 * Base for NPC attacks. Init stores the owner and a completion callback, and SetTarget stores the
 * target. The virtual hooks default to zero cost, any target, chance support and allowed
 * cancelling. CancelAttack and OnStunCancelAttack both end in OnAttackComplete, which fires the
 * stored callback; the stun path first stops the owner's overriding animation with zero fade.
 */
using Garrato.Animation;
using System;
using UnityEngine;

namespace Garrato
{
	public class CharacterAttack : ScriptableObject
	{
		private Action OnAttackCompleteAction;
		protected CharacterBase targetCharacter;
		protected NonPlayerCharacter owner;

		public float cooldownTime;
		public bool disableCompleteCallback;

		public virtual void Init(NonPlayerCharacter owner, Action OnAttackComplete)
		{
			this.owner = owner;
			OnAttackCompleteAction = OnAttackComplete;
		}

		public virtual void DrawDearDebugger()
		{
		}

		public virtual bool SupportsChance()
		{
			return true;
		}

		public virtual bool CanTarget(CharacterBase target)
		{
			return true;
		}


		public virtual void SetTarget(CharacterBase target)
		{
			targetCharacter = target;
		}

		public virtual float GetCost(NonPlayerCharacter npc, CharacterBase target)
		{
			return 0f;
		}

		public virtual string GetDebugInfo()
		{
			return "";
		}

		public virtual void Update()
		{
		}

		public virtual void OnStunCancelAttack()
		{
			owner.avatar.characterAnimator.StopOverridingAnimation(0f);
			OnAttackComplete();
		}

		protected virtual void OnAttackComplete()
		{
			OnAttackCompleteAction?.Invoke();
		}

		public virtual void CancelAttack()
		{
			OnAttackComplete();
		}

		public virtual bool CanAutoCancelAttack()
		{
			return true;
		}

		/// <summary>
		/// Defaults to the auto-cancel rule, so overriding CanAutoCancelAttack also changes stun
		/// cancelling unless this method is overridden too.
		/// </summary>
		public virtual bool CanStunCancelAttack()
		{
			return CanAutoCancelAttack();
		}

		public virtual void OnTargetHandStateHandlerChange(HandStateHandler newHandler, HandStateHandler oldHandler)
		{
		}
	}
}
