/*
 * Holds two clip references, one for equipping and one for picking up an item.
 */
using UnityEngine;

namespace Garrato
{
	[System.Serializable]
	public class DefaultAssets
	{
		public RaltadexAudioClip onItemEquip;
		public RaltadexAudioClip onItemPickup;
	}
}
