/*
 * Plays a video when enabled and shows timed subtitles parsed from a text asset. It finishes when
 * the clip's length plus a wait has elapsed or when the player holds any input long enough. Timing
 * uses Time.time measured from enable rather than the player's own state. Finishing stops the
 * video, invokes onVideoComplete and sets a flag so this happens only once per enable.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Garrato.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Garrato.UI
{
    /// <summary>
    /// A video-playing UI layer with subtitles support.
    /// </summary>
    public class VideoPlayerUI : MonoBehaviour
    {
        [SerializeField]
        private VideoPlayer videoPlayer;
        [SerializeField]
        private float completeWaitTime = 0;
        
        [SerializeField]
        private bool enableSkipWithHold;
        [SerializeField]
        private Transform showWhenSkipping;
        [SerializeField]
        private float skipHoldTime;
        [SerializeField]
        private float skipHideTime;
        [SerializeField]
        private Image skipImage;
        
        
        [SerializeField]
        private UnityEvent onVideoComplete;

        [Header("Subtitles")]
        [SerializeField]
        private TextAsset subtitles;
        [SerializeField]
        private Transform subtitleContainer;
        [SerializeField]
        private TMP_Text subtitleText;

        private List<Subtitle> subtitleContents;

        /// <summary>
        /// Time.time at enable; elapsed video time is Time.time minus this.
        /// </summary>
        private float startTime = 0;

        private float lastKeyHoldTime;
        private float startKeyHoldTime;

        private bool done;

        private void OnEnable()
        {
            done = false;
            showWhenSkipping.gameObject.SetActive(false);
            startTime = Time.time;
            videoPlayer.Play();

            BuildSubtitles();
        }

        private void BuildSubtitles()
        {
            // The list is rebuilt on each enable; without a subtitle asset it stays empty and
            // Update skips subtitles.
            subtitleContents = new List<Subtitle>();
            if (subtitles == null)
            {
                return;
            }
            else
            {
                // Each non-blank line is start~duration~text with invariant-culture numbers, so
                // "1.5~3~Hello" shows Hello from 1.5 to 4.5 seconds; text after a further tilde is
                // dropped.
                var splitData = subtitles.text.Split('\n');
                foreach (var sData in splitData)
                {
                    if (string.IsNullOrWhiteSpace(sData))
                    {
                        continue;
                    }

                    var s = sData.Split('~');

                    var sub = new Subtitle
                    {
                        startTime = float.Parse(s[0], CultureInfo.InvariantCulture),
                        time = float.Parse(s[1], CultureInfo.InvariantCulture),
                        subtitle = s[2],
                    };

                    subtitleContents.Add(sub);
                }
            }
        }

        private void UpdateSubtitles()
        {
            // Takes, in file order, the last entry whose start has passed, which is the most
            // recent one when lines are sorted by start.
            var sub = subtitleContents.LastOrDefault(s => s.startTime < Time.time - startTime);

            // At 5 seconds the example entry ended at 4.5, so the container is hidden until a
            // later entry starts.
            if (sub == null || sub.startTime + sub.time < Time.time - startTime)
            {
                subtitleContainer.gameObject.SetActive(false);
                return;
            }

            subtitleContainer.gameObject.SetActive(true);
            subtitleText.text = GarratoMasterData.Instance.ApplyColorCodes(sub.subtitle);
        }

        private void Update()
        {
            if (done)
            {
                return;
            }
            
            if (subtitleContents.Count > 0)
            {
                UpdateSubtitles();
            }
            
            // For example, a 10 second clip with completeWaitTime 1 completes once 11 seconds have
            // passed since enable.
            if (startTime + videoPlayer.length + completeWaitTime < Time.time)
            {
                videoPlayer.Stop();
                onVideoComplete.Invoke();

                done = true;
                return;
            }

            // The first frame with input shows the skip indicator and starts the hold timer;
            // holding past skipHoldTime ends the video as if it had completed.
            if (InputManager.IsAnyInputDown(out _))
            {
                if (!showWhenSkipping.gameObject.activeSelf)
                {
                    showWhenSkipping.gameObject.SetActive(true);
                    skipImage.fillAmount = 0;
                    startKeyHoldTime = Time.time;
                }
                else if (startKeyHoldTime + skipHoldTime < Time.time)
                {
                    // Skipping takes the same path as natural completion, so onVideoComplete fires
                    // here instead.
                    videoPlayer.Stop();
                    onVideoComplete.Invoke();

                    done = true;
                    return;
                }

                lastKeyHoldTime = Time.time;
                // Adding deltaTime/skipHoldTime each frame fills the image to 1 after skipHoldTime
                // seconds of holding.
                skipImage.fillAmount += Time.deltaTime / skipHoldTime;
            }
            else if (showWhenSkipping.gameObject.activeSelf && lastKeyHoldTime + skipHideTime < Time.time)
            {
                // The indicator hides after skipHideTime without input; a press before that
                // continues the same hold timer, because startKeyHoldTime only resets when the
                // indicator reappears.
                showWhenSkipping.gameObject.SetActive(false);
                return;
            }
        }

        /// <summary>
        /// One parsed subtitle line; time is its duration in seconds.
        /// </summary>
        private class Subtitle
        {
            public float startTime;
            public float time;
            public string subtitle;
        }
    }
}
