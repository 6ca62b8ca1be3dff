/*
 * Fades the alpha of every TMP text and Image under this object, gathered once in Awake, in
 * per-frame steps of unscaled time. FadeInAndOut runs fade-in, hold and fade-out as one coroutine.
 * If the object is inactive, the timings are parked in waitingData and started from OnEnable. With
 * disableParentOnComplete, the parent is shown for the sequence and hidden after it, and a
 * FaderUIParent on the parent reactivates any fader still waiting when the parent comes back.
 * fadeSequence numbers each sequence, so a newer call makes older ones stop at their next check.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.Utility
{
    public class FaderUI : MonoBehaviour
    {
        public float defaultValue;
        public bool disableParentOnComplete;
        bool fading;
        float[] waitingData;
        Coroutine fadingCoroutine;
        int fadeSequence;

        FaderUIParent parentObject;

        float currentAlpha;

        TMP_Text[] textObjects;
        Image[] images;
        bool isActivating;

        public System.Action OnFadeOutComplete;

        public void Awake()
        {
            if (disableParentOnComplete)
            {
                parentObject = transform.parent.gameObject.GetComponent<FaderUIParent>();
                if (parentObject == null)
                {
                    parentObject = transform.parent.gameObject.AddComponent<FaderUIParent>();
                }

                parentObject.registeredFaders.Add(this);
            }

            textObjects = GetComponentsInChildren<TMP_Text>();
            images = GetComponentsInChildren<Image>();
        }

        public void OnEnable()
        {
            // Set while FadeInAndOut activates the objects itself. SetActive(true) calls OnEnable
            // at once, and this handler must not start or hide anything during that call.
            if (isActivating)
                return;

            if (!fading)
            {
                SetAlpha(defaultValue);
            }

            if (waitingData != null)
            {
                CoroutineManager.RunExternalCoroutine(FadeInAndOut(waitingData));
            }
            else if (!fading && disableParentOnComplete)
            {
                // With nothing pending the parent is hidden again, so it stays visible only while
                // a fade runs.
                transform.parent.gameObject.SetActive(false);
            }
        }

        public bool isWaiting => waitingData != null;

        public void OnDisable()
        {
        }

        public void FadeIn(float t)
        {
            CoroutineManager.RunExternalCoroutine(_FadeTextToFullAlpha(t));
        }

        public void FadeOut(float t)
        {
            CoroutineManager.RunExternalCoroutine(_FadeTextToZeroAlpha(t));
        }

        public void FadeInAndOut(float inTime, float delay, float outTime)
        {
            float[] data =
            {
                inTime,
                delay,
                outTime
            };

            if (disableParentOnComplete)
            {
                isActivating = true;
                transform.parent.gameObject.SetActive(true);
                gameObject.SetActive(true);
            }

            if (gameObject.activeInHierarchy)
            {
                if (fadingCoroutine != null)
                {
                    CoroutineManager.StopACoroutine(fadingCoroutine);
                }

                CoroutineManager.RunExternalCoroutine(FadeInAndOut(data));
                isActivating = false;
            }
            else
            {
                isActivating = false;

                waitingData = data;
            }
        }


        IEnumerator FadeInAndOut(float[] data)
        {
            fading = true;
            int sequence = ++fadeSequence;
            // A fade-out left running by an earlier sequence would pull against this fade-in.
            CoroutineManager.StopACoroutine(fadingCoroutine);

            CoroutineManager.RunExternalCoroutine(_FadeTextToFullAlpha(data[0]));
            // Waits through the fade-in plus the hold before starting the fade-out; with times of
            // 1, 2 and 0.5 seconds, the fade-out starts at 3 s.
            yield return new WaitForSecondsRealtime(data[0] + data[1]);
            if (sequence != fadeSequence)
                yield break;
            fadingCoroutine = CoroutineManager.RunExternalCoroutine(_FadeTextToZeroAlpha(data[2]));

            // Waits the sum of all three times, measured from the start of the fade-out, so with
            // 1, 2 and 0.5 the sequence finishes at 6.5 s.
            yield return new WaitForSecondsRealtime(data[0] + data[1] + data[2]);
            if (sequence != fadeSequence)
                yield break;

            if (disableParentOnComplete)
            {
                transform.parent.gameObject.SetActive(false);
            }

            fading = false;
            // Cleared only here, so isWaiting stays true until a sequence runs to its end.
            waitingData = null;
        }

        /// <summary>
        /// Each frame adds unscaledDeltaTime / t. At 60 fps with t = 0.5, alpha climbs about 0.033
        /// per frame and reaches 1 after roughly 30 frames, and may end slightly above 1.
        /// </summary>
        public IEnumerator _FadeTextToFullAlpha(float t)
        {
            while (GetAlpha() < 1)
            {
                SetAlpha(GetAlpha() + (Time.unscaledDeltaTime / t));
                yield return null;
            }
        }

        public IEnumerator _FadeTextToZeroAlpha(float t)
        {
            while (GetAlpha() > 0)
            {
                SetAlpha(GetAlpha() - (Time.unscaledDeltaTime / t));
                yield return null;
            }

            // Raised after every fade to zero, whether it came from FadeOut or from the sequence.
            OnFadeOutComplete?.Invoke();
        }

        public float GetAlpha()
        {
            return currentAlpha;
        }

        void SetAlpha(float alpha)
        {
            currentAlpha = alpha;
            foreach (var textObject in textObjects)
            {
                if (textObject != null)
                    textObject.color = new Color(textObject.color.r, textObject.color.g, textObject.color.b, alpha);
            }

            foreach (var image in images)
            {
                if (image != null)
                    image.color = new Color(image.color.r, image.color.g, image.color.b, alpha);
            }
        }
    }
}
