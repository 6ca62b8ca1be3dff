/*
 * Melee extension of IAIItem: an enable check, a timed attack and behavior data.
 */
using Garrato.Item;
using UnityEngine;

namespace Garrato {
	public interface IAIMeleeItem : IAIItem {
		public bool EnableMelee();
		public void AIAttack(float aimTime);
		public MeleeItemAIBehavior GetBehaviorData();
	}
}
