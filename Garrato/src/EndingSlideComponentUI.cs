/*
 * Plays an ending slideshow. After startDelay it walks every slide of each slideset, taken from
 * the inspector list or from the static list. Each slide fades in, holds, fades out and is
 * followed by a pause. For each slide a separate coroutine starts the voice clip after its own
 * delay, so voice timing runs alongside the fades. When all slides finish it waits
 * onCompleteDelay, then either starts a new game or signals a scene change and loads the named
 * scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Garrato {
    public class EndingSlideComponentUI : MonoBehaviour {
        /// <summary>
        /// Static, so it can be filled before this component starts. It is read only when
        /// enableHardcodedSlides is false, and foreach throws if it is null then.
        /// </summary>
        public static List<SlidesetAsset> chosenSlidesets;

        [SerializeField] public bool enableHardcodedSlides;
        [SerializeField] public List<SlidesetAsset> hardcodedSlides;

        [SerializeField] public Image slideShowImage;
        [SerializeField] private float fadeSpeed;
        [SerializeField] private float startDelay;
        [SerializeField] private float inBetweenDelay;


        private Coroutine voiceCoroutine;

        [Header("On Complete")]
        [SerializeField] private float onCompleteDelay = 2;

        [SerializeField] private bool playNewGame;

        [SerializeField] private string loadSceneName = "Credits";

        IEnumerator Start() {
            // Starts fully transparent so nothing shows during startDelay.
            slideShowImage.color = new Color(1,1,1,0);
            yield return new WaitForSeconds(startDelay);
            List<SlidesetAsset> slides = enableHardcodedSlides ? hardcodedSlides : chosenSlidesets;

            foreach(SlidesetAsset slideSet in slides) {
                foreach(var slide in slideSet.slides) {
                    // The voice coroutine is not awaited, so the clip's timing depends only on
                    // voiceStartDelay, not on the fades below.
                    voiceCoroutine = StartCoroutine(PlayVoice(slide));

                    slideShowImage.sprite = slide.slide;

                    float fade = 0;
                    while(fade < 1) {

                        slideShowImage.color = new Color(1,1,1,fade);
                        // Alpha rises by fadeSpeed per second; for example, fadeSpeed 2 gives a
                        // fade of about half a second.
                        fade += Time.deltaTime * fadeSpeed;
                        yield return null;
                    }
                    // Hold time is per slide and is counted only after the fade-in loop ends.
                    yield return new WaitForSeconds(slide.slideTime);

                    //Fade Out
                    float fadeOut = 0;
                    while(fadeOut < 1) {

                        // Same rate as the fade-in, so fade-out lasts equally long, with alpha
                        // running from 1 down toward 0.
                        slideShowImage.color = new Color(1,1,1,1-fadeOut);
                        fadeOut += Time.deltaTime * fadeSpeed;
                        yield return null;
                    }

                    yield return new WaitForSeconds(inBetweenDelay);
                }
            }

            yield return new WaitForSeconds(onCompleteDelay);

            if(playNewGame) {
                GarratoMaster.PlayGame();
            } else {
                // The scene-change notice is sent before the load is requested.
                GarratoMaster.TriggerOnActiveSceneChange();
                SceneManager.LoadScene(loadSceneName);
            }
        }

        private IEnumerator PlayVoice(SlidesetAsset.SlidesetSlide slide) {
            // Waits the configured number of seconds before the voice starts.
            yield return new WaitForSeconds(slide.voiceStartDelay);
            // Each slide's voice overwrites this field, so it holds only the most recently started
            // clip.
            voiceInstance = SoundManager.PlayAudio(slide.voiceClip, MixerGroup.ui, 1, false);
        }

        private PooledAudioSource voiceInstance;
    }
}
