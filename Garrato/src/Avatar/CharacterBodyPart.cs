/*
 * Passes damage dealt to one body part on to the owning character's stats. Projectile hits on the
 * head are scaled by a global multiplier first. The owning avatar is found lazily in the parent
 * hierarchy and then cached.
 */
using UnityEngine;

namespace Garrato.Avatar
{
	public class CharacterBodyPart : MonoBehaviour, IDamagable
	{
		private CharacterAvatar avatar;

		/// <summary>
		/// Looks first for a CharacterAvatar on this object or a parent, then falls back to the
		/// avatar field of a parent CharacterBase. Once a result is found it is cached, so later
		/// reads skip both searches.
		/// </summary>
		public CharacterAvatar Avatar
		{
			get
			{
				if (avatar == null)
				{
					avatar = GetComponentInParent<CharacterAvatar>();
				}

				if (avatar == null)
				{
					CharacterBase cb = GetComponentInParent<CharacterBase>();
					if (cb != null)
					{
						avatar = cb.avatar;
					}
				}
				
				return avatar;
			}
		}

		public CharacterBase Character => Avatar != null ? Avatar.TryGetCharacter() : null;

		public CharacterBodyPartType type;

		public bool allowCollisionWhileAlive = false;
		
		public bool enableArrowStick = true;
		
		// Healthbar

		HealthbarUIData IDamagable.GetHealthbarData()
		{
			return ((IDamagable)Character.Stats).GetHealthbarData();
		}

		public float Damage(float damage, DamageContext context)
		{
			if (Character != null)
			{
				// The head bonus applies only to projectile hits whose damage form is not effect.
				// For example, with a multiplier of 2, a 10-point arrow to the head deals 20.
				if (type == CharacterBodyPartType.Head && context.damageForm != DamageForm.effect && context.isProjectile)
				{
					Debug.Log("Head Damage");
					damage *= RPGBalance.Instance.headDamageMultiplier;
				}
				
				return Character.Stats.Damage(damage, context);
			}
			// With no owning character nothing is dealt, and 0 is returned.
			return 0f;
		}

		public float DamagePoint(float damage, Vector3 position, DamageContext context)
		{
			if (Character != null)
			{
				if (type == CharacterBodyPartType.Head && context.damageForm != DamageForm.effect && context.isProjectile)
				{
					Debug.Log("Head Damage");
					damage *= RPGBalance.Instance.headDamageMultiplier;
				}
				return Character.Stats.DamagePoint(damage, position, context);
			}
			return 0f;
		}
	}
}
