/*
 * Quickslot actions for use and for selection, each with an optional completion callback, plus a
 * cooldown duration and an enable check that takes a player flag.
 */
using System;

namespace Garrato.Item
{
	public interface IQuickslotItem
	{
		public float GetTotalQuickUseCooldownDuration();
		public bool TriggerQuickUse(Action onComplete = null);
		public bool EnableQuickUse(bool isPlayer);
		public void TriggerQuickSelection(Action onComplete = null);
	}
}
