/*
 * Runs a boot logo sequence. After logoVisualDelay it shows the logo and fires the open trigger,
 * then after logoAudioDelay more it plays the logo sound. FadeAnimation fires the close trigger.
 */
using System.Collections;
using UnityEngine;

namespace Garrato.UI
{
	public class BootUI : MonoBehaviour 
	{
		[SerializeField]
		private float logoVisualDelay;
		[SerializeField]
		private float logoAudioDelay;
		[SerializeField]
		private GameObject logoVisual;
		[SerializeField]
		private RaltadexAudioClip logoAudio;
		[SerializeField]
		private Animator animator;
		[SerializeField]
		private string closeProperty = "close";
		[SerializeField]
		private string startProperty = "open";

		private IEnumerator Start()
		{
			// Realtime waits keep the sequence running even while Time.timeScale is 0.
			yield return new WaitForSecondsRealtime(logoVisualDelay);

			logoVisual.SetActive(true);
			animator.SetTrigger(startProperty);

			yield return new WaitForSecondsRealtime(logoAudioDelay);

			SoundManager.PlayAudio(logoAudio, MixerGroup.ui, 1f, false, null);
		}

		public void FadeAnimation()
		{
			animator.SetTrigger(closeProperty);
		}
	}
}
