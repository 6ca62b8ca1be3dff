/*
 * Shows a shared tooltip when a ShowStatusEffectTooltipMessage arrives and hides it when the
 * message's owner is null. The container starts hidden, and messages are handled only while this
 * component is enabled.
 */
using Garrato.Item;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
	public class StatusEffectTooltipContainerUI : MonoBehaviour
	{
		public GameObject tooltipContainer;
		public TooltipUI tooltipUI;

		public class ShowStatusEffectTooltipMessage
		{
			public ITooltipOwner tooltipOwner;
		}

		private void OnEnable()
		{
			tooltipContainer.SetActive(false);
			MessagingSystem.AddLegacyListener<ShowStatusEffectTooltipMessage>(OnShowStatusEffect);
		}

		private void OnDisable()
		{
			MessagingSystem.RemoveLegacyListener<ShowStatusEffectTooltipMessage>(OnShowStatusEffect);
		}

		private void OnShowStatusEffect(ShowStatusEffectTooltipMessage message)
		{
			tooltipContainer.SetActive(message.tooltipOwner != null);

			if (message.tooltipOwner != null)
			{
				// Only a non-null owner is passed on, because TooltipUI reads its name and data.
				tooltipUI.SetTooltipOwner(message.tooltipOwner);
			}
		}
	}
}
