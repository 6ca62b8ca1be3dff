/*
 * A Start coroutine plays the sprites once in list order. The image starts transparent, and after
 * startDelay each slide fades in, holds for slideTime, fades out, then waits inBetweenDelay before
 * the next.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
    public class CreditsSlideShowUI : MonoBehaviour
    {
        [SerializeField] List<Sprite> slideShows = null;
        [SerializeField] public Image slideShowImage = null;
        /// <summary>
        /// Each fade takes about 1/fadeSpeed seconds; this must be above zero, or alpha never
        /// advances and the fade loop never exits.
        /// </summary>
        [SerializeField] float fadeSpeed = 0f;
        [SerializeField] float slideTime = 0f;
        [SerializeField] float startDelay = 0f;
        [SerializeField] float inBetweenDelay = 0f;

        IEnumerator Start()
        {
            slideShowImage.color = new Color(1f, 1f, 1f, 0f);
            yield return new WaitForSeconds(startDelay);
            foreach (Sprite sprite in slideShows)
            {
                slideShowImage.sprite = sprite;
                float fadeIn = 0f;
                // The loop stops before writing an alpha of 1, so the last fade-in frame is just
                // under full opacity.
                while(fadeIn < 1f)
                {
                    slideShowImage.color = new Color(1f, 1f, 1f, fadeIn);
                    fadeIn += Time.deltaTime * fadeSpeed;
                    yield return null;
                }
                yield return new WaitForSeconds(slideTime);
                float fadeOut = 0f;
                while (fadeOut < 1f)
                {
                    slideShowImage.color = new Color(1f, 1f, 1f, 1f - fadeOut);
                    fadeOut += Time.deltaTime * fadeSpeed;
                    yield return null;
                }
                yield return new WaitForSeconds(inBetweenDelay);
            }
        }
    }
}
