/*
 * Opens the configured link in the browser on press and, when an analytics event name is set, also
 * submits that name as a design event.
 */
using UnityEngine;

namespace Garrato.UI
{
	[AddComponentMenu("Garrato/UI/Link Button")]
	public class LinkButtonUI : MonoBehaviour
	{
		public string link;
		public string sendAnalyticsEvent;

		public void ButtonOnPress()
		{
			Application.OpenURL(link);
			if (!string.IsNullOrEmpty(sendAnalyticsEvent))
				AnalyticsUtil.SubmitDesignEvent(sendAnalyticsEvent) ;
		}
	}
}
