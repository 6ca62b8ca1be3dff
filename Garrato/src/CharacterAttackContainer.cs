/*
 * Pairs an attack with a 0–1 chance; EnableChance is false without an attack and otherwise follows
 * the attack's SupportsChance.
 */
using UnityEngine;

namespace Garrato
{
	[System.Serializable]
	public class CharacterAttackContainer
	{
		public CharacterAttack attack;
		[Range(0, 1)]
		public float chance = 1f;

		public bool EnableChance()
		{
			if(attack == null)
			{
				return false;
			}
			return attack.SupportsChance();
		}
	}
}
