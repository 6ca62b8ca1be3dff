/*
 * Gives an item a float value for AI, which depends on the enemy flag.
 */
using Garrato.Item;
using UnityEngine;

namespace Garrato
{
	public interface IAIItem
	{
		float GetAIValue(bool isEnemy);
	}
}
