/*
 * Runs a timed fade-in, hold, fade-out sequence on a fading screen and raises an inspector event
 * at each boundary. StartFade launches the coroutine; each call starts a new, independent
 * sequence.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace Garrato.UI
{
	public class LoadscreenFaderUI : MonoBehaviour
	{
		[SerializeField]
		private FadingScreenUI fadingScreen;

		[SerializeField]
		private float fadeInSpeed;
		[SerializeField]
		private float waitTime;
		[SerializeField]
		private float fadeOutSpeed;

		[SerializeField]
		private UnityEvent onFadeInStart;
		[SerializeField]
		private UnityEvent onFadeInComplete;
		[SerializeField]
		private UnityEvent onFadeOutStart;
		[SerializeField]
		private UnityEvent onFadeOutComplete;

		public void StartFade()
		{
			StartCoroutine(FadeCoroutine());
		}

		private IEnumerator FadeCoroutine()
		{
			onFadeInStart.Invoke();
			fadingScreen.FadeIn(fadeInSpeed);
			// The wait is the reciprocal of the speed, so a speed of 2 waits 0.5 seconds; realtime
			// waits keep running while timeScale is zero.
			yield return new WaitForSecondsRealtime(1/fadeInSpeed);
			// One extra frame lets the fade's final step apply before onFadeInComplete is raised;
			// the fade-out below waits the same way.
			yield return null;
			onFadeInComplete.Invoke();
			yield return new WaitForSecondsRealtime(waitTime);
			onFadeOutStart.Invoke();
			fadingScreen.FadeOut(fadeOutSpeed);
			yield return new WaitForSecondsRealtime(1 / fadeOutSpeed);
			yield return null;
			onFadeOutComplete.Invoke();

		}
	}
}
