/*
 * Plays an overriding weapon animation as an attack. During it, the configured enchantments are
 * added to the primary-hand item and the hand handler's attack override is enabled. StartAction
 * applies these and OnStop removes them. Update returns true once the animation's completion
 * callback fires.
 */
using System;
using System.Collections.Generic;
using Garrato.Animation;
using Garrato.Item;
using UnityEngine;

namespace Garrato
{
	[CreateAssetMenu(menuName = "Garrato/Character/Actions/Weapon Attack Action")]
	public class WeaponAttackAction : CharacterAction
	{
		[SerializeField]
		private Avatar.AnimationClipSelection animation;
		[SerializeField]
		private float animationFadeSpeed;
		[SerializeField]
		private float aimTime;
		[SerializeField]
		private float attackTime;

		[SerializeField]
		private List<LeveledEnchantmentData> enchantments;
		[SerializeField]
		private List<ItemData> whiteListWeapons;


		private bool completed;
		private List<EquipItem.EnchantmentState> enchantmentStates;


		/// <summary>
		/// Evaluated on every access, so StartAction and OnStop each act on whichever handler is
		/// current then; it is null when that handler isn't an AttackingItemHandStateHandler.
		/// </summary>
		private AttackingItemHandStateHandler simpleHandItem => character.CurrentItemHandStateHandler as AttackingItemHandStateHandler;

		/// <summary>
		/// Needs an item in the primary hand, an unsheathed hand state and no active override. An
		/// empty whitelist allows any weapon; otherwise the item data must equal a listed entry or
		/// have it in its parent chain.
		/// </summary>
		public override bool CanRun(CharacterBase character)
		{
			if(character.GetPrimaryHandItem() == null)
			{
				return false;
			}
			if(character.CurrentItemHandStateHandler?.state != ItemHandStateHandler.State.Unsheathed)
			{
				return false;
			}
			if(character.IsOverriding)
			{
				return false;
			}
			if(whiteListWeapons.Count == 0)
			{
				return true;
			}
			foreach(var item in whiteListWeapons)
			{
				if(character.GetPrimaryHandItem().itemData == item || character.GetPrimaryHandItem().itemData.HasParentInChain(item))
				{
					return true;
				}
			}
			return false;
		}

		public override void StartAction()
		{
			base.StartAction();
			character.EnableOverriding(null);
			character.animator.PlayOverridingAnimation(animation, animationFadeSpeed, false, null, OnAnimComplete);
			enchantmentStates = new List<EquipItem.EnchantmentState>();
			foreach(var ench in enchantments)
			{
				enchantmentStates.Add(character.GetPrimaryHandItem().AddEnchantment(ench.enchantment, ench.level, true, true));
			}
			if(simpleHandItem != null)
			{
				simpleHandItem.SetAttackOverrideEnabled(true);
			}
		}

		private void OnAnimComplete()
		{
			completed = true;
		}

		public override void OnStop()
		{
			base.OnStop();
			character.DisableOverriding();
			if(simpleHandItem != null)
			{
				simpleHandItem.SetAttackOverrideEnabled(false);
			}
			// Removal uses the states recorded in StartAction, so OnStop must follow a StartAction
			// on this instance.
			foreach(var ench in enchantmentStates)
			{
				character.GetPrimaryHandItem().RemoveEnchantment(ench.data);
			}
		}

		public override bool Update()
		{
			return completed;
		}
	}
}
