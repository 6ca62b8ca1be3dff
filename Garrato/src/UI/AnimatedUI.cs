/*
 * Plays a show or hide clip on a legacy Animation component added at runtime, with a UI sound for
 * each. OnEnable adds the component once and registers the clips as "show" and "hide", then shows
 * if playOnEnable is set. With autoHide, Show starts a timer that calls Hide after hideTime
 * seconds, and ResetHideTimer restarts it. When disableOnHide is set, Hide waits out the hide
 * clip, then deactivates the object if autoHide is on and raises OnHideComplete.
 */
using System.Collections;
using UnityEngine;

namespace Garrato.UI
{
    public class AnimatedUI : MonoBehaviour
    {
        [SerializeField]
        private AnimationClip showAnimation;
        [SerializeField]
        private AnimationClip hideAnimation;
        [SerializeField]
        private bool playOnEnable = true;
		[SerializeField]
		private bool autoHide;
		[SerializeField]
		private float hideTime = 1;
        [SerializeField]
        private bool disableOnHide = true;
        [SerializeField]
        private RaltadexAudioClip showClip;
        [SerializeField]
        private RaltadexAudioClip hideClip;

        private UnityEngine.Animation animator;
        private Coroutine hideStartTimer;
		private Coroutine hideCompleteTimer;

		public bool isShowing { get; private set; }
		public bool isHiding { get; private set; }

        public System.Action OnHideComplete;

		private void OnEnable()
		{
			// The component is added only on the first enable, so later enables reuse it and do
			// not register the clips again.
			if (animator == null)
			{
				animator = gameObject.AddComponent<UnityEngine.Animation>();
				animator.AddClip(showAnimation, "show");
				animator.AddClip(hideAnimation, "hide");
			}
			
			if (playOnEnable)
			{
				Show();
			}
		}

		public void Show()
		{
			SoundManager.PlayAudio(showClip, MixerGroup.ui, 1f, false, null);
			animator.Play("show");
			isShowing = true;
			isHiding = false;

			// A repeated Show with autoHide stops the previous timer before starting another.
			if (autoHide)
			{
				if (hideStartTimer != null)
				{
					StopCoroutine(hideStartTimer);
				}
				hideStartTimer = StartCoroutine(HideTimer());
			}
			// Cancels a pending hide-complete wait, so a Show during the hide animation does not
			// deactivate the object or raise OnHideComplete afterwards.
			if (hideCompleteTimer != null)
			{
				StopCoroutine(hideCompleteTimer);
			}
		}

		public void Hide()
		{
			SoundManager.PlayAudio(hideClip, MixerGroup.ui, 1f, false, null);
			animator.Play("hide");
			isShowing = false;
			isHiding = true;
			if (hideStartTimer != null)
			{
				StopCoroutine(hideStartTimer);
			}
			if (disableOnHide)
			{
				hideCompleteTimer = StartCoroutine(HideCompleteTimer());
			}
		}

		/// <summary>
		/// Only restarts the timer while not hiding; hideStartTimer is null if autoHide never started
		/// one.
		/// </summary>
		public void ResetHideTimer()
		{
			if (isHiding)
				return;

			if (hideStartTimer != null)
				StopCoroutine(hideStartTimer);
			hideStartTimer = StartCoroutine(HideTimer());
		}

		private IEnumerator HideTimer()
		{
			yield return new WaitForSeconds(hideTime);

			Hide();
		}

		private IEnumerator HideCompleteTimer()
		{
			// The wait matches the hide clip's length; a 0.5 second clip deactivates the object
			// 0.5 seconds after Hide.
			yield return new WaitForSeconds(hideAnimation.length);

			if (autoHide)
			{
				gameObject.SetActive(false);
			}
			OnHideComplete?.Invoke();
		}
	}
}
