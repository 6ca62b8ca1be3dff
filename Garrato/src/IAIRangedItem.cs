/*
 * Ranged extension of IAIItem: an enable check, a timed shot, an aim direction as an out value
 * with a bool result, a shoot location, behavior data and a requirements switch.
 */
using Garrato.Item;
using UnityEngine;

namespace Garrato
{
	public interface IAIRangedItem : IAIItem
	{
		bool EnableRanged();
		void AIShoot(float aimTime);
		bool GetAimDirection(Vector3 startPosition, Vector3 targetPosition, out Vector3 direction);
		void SetNoRequirements(bool noRequirements);
		Vector3 GetShootLocation();
		RangedItemAIBehavior GetBehaviorData();
	}
}
