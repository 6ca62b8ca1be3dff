using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// Handle for one sound played by the <see cref="SoundManager"/> on one of its pooled
    /// AudioSources. The handle belongs to a single play: once the sound ends or is stopped it is
    /// complete, and audioSource is cleared because the AudioSource goes back to the pool.
    /// </summary>
    public class PooledAudioSource
    {
        /// <summary>
        /// The AudioSource playing this sound; null once complete.
        /// </summary>
        public AudioSource audioSource;

        /// <summary>
        /// True once the sound has ended or been stopped.
        /// </summary>
        public bool complete;

        public RaltadexAudioClip clip;
        public MixerGroup mixerGroup;

        /// <summary>
        /// Volume before fading: the caller's volume times the clip's and the mixer group's.
        /// </summary>
        public float baseVolume = 1f;

        private Transform followTarget;
        private Vector3 followOffset;
        private bool following;

        private float fade = 1f;
        private float fadeTarget = 1f;
        private float fadeSpeed;
        private bool stopWhenFaded;
        private float volumeScale = 1f;
        private bool paused;

        private List<Component> registeredComponents;

        /// <summary>
        /// Called once when the sound becomes complete.
        /// </summary>
        public System.Action onComplete;

        public bool IsPlaying => !complete && audioSource != null && audioSource.isPlaying;
        public bool Paused => paused;
        public float Fade => fade;

        /// <summary>
        /// Components (filters) added to the AudioSource's object for this sound only. They are
        /// destroyed when the sound completes so the pooled object comes back clean.
        /// </summary>
        public void RegisterComponent(Component component)
        {
            if (component == null) return;
            if (registeredComponents == null) registeredComponents = new List<Component>();
            registeredComponents.Add(component);
        }

        /// <summary>
        /// Keeps the sound at the target's position (plus the offset turned by the target's
        /// rotation) every frame.
        /// </summary>
        public void Follow(Transform target, Vector3 offset)
        {
            followTarget = target;
            followOffset = offset;
            following = target != null;
            UpdatePosition();
        }

        /// <summary>
        /// Extra volume factor on top of the base volume, e.g. a day/night curve. Range 0 to 1.
        /// </summary>
        public void SetVolumeScale(float scale)
        {
            volumeScale = Mathf.Clamp01(scale);
            ApplyVolume();
        }

        /// <summary>
        /// Fades from silence up to full volume, gaining speed of the full volume per second. A
        /// speed of 0 or less jumps there at once.
        /// </summary>
        public void FadeIn(float speed)
        {
            if (complete) return;
            // A sound already at full volume starts again from silence; one that is fading out
            // turns around from where it is.
            if (!stopWhenFaded && fade >= 1f) fade = 0f;
            FadeTo(1f, speed, false);
        }

        /// <summary>
        /// Fades to silence at speed (full volume per second), then stops the sound.
        /// </summary>
        public void FadeOut(float speed)
        {
            FadeTo(0f, speed, true);
        }

        /// <summary>
        /// Moves the fade factor towards target at speed per second; 0 or less applies it at once.
        /// With stopWhenDone the sound is stopped once silent.
        /// </summary>
        public void FadeTo(float target, float speed, bool stopWhenDone)
        {
            if (complete) return;
            fadeTarget = Mathf.Clamp01(target);
            fadeSpeed = speed;
            stopWhenFaded = stopWhenDone;
            if (speed <= 0f)
            {
                fade = fadeTarget;
            }
            ApplyVolume();
        }

        public void Pause()
        {
            if (complete || paused) return;
            paused = true;
            audioSource.Pause();
        }

        public void UnPause()
        {
            if (complete || !paused) return;
            paused = false;
            audioSource.UnPause();
        }

        internal void Begin(AudioSource source, RaltadexAudioClip clip, MixerGroup group, float volume)
        {
            audioSource = source;
            this.clip = clip;
            mixerGroup = group;
            baseVolume = volume;
            complete = false;
            ApplyVolume();
        }

        /// <summary>
        /// Advances position and fade. Returns false once the sound has finished.
        /// </summary>
        internal bool Tick(float deltaTime)
        {
            if (complete || audioSource == null) return false;

            if (following)
            {
                if (followTarget == null)
                {
                    // The followed object is gone: a looping sound would never end, so it stops;
                    // a one-shot finishes where the object was.
                    following = false;
                    if (audioSource.loop) return false;
                }
                UpdatePosition();
            }

            if (fade != fadeTarget)
            {
                fade = Mathf.MoveTowards(fade, fadeTarget, fadeSpeed * deltaTime);
                ApplyVolume();
            }
            if (stopWhenFaded && fade <= 0f)
            {
                return false;
            }

            if (paused) return true;
            return audioSource.isPlaying;
        }

        /// <summary>
        /// Marks the handle complete and cleans the AudioSource for reuse.
        /// </summary>
        internal void Finish()
        {
            if (complete) return;
            complete = true;
            if (audioSource != null)
            {
                audioSource.Stop();
                audioSource.clip = null;
            }
            if (registeredComponents != null)
            {
                foreach (Component component in registeredComponents)
                {
                    if (component != null) Object.Destroy(component);
                }
                registeredComponents = null;
            }
            audioSource = null;
            followTarget = null;
            following = false;

            System.Action callback = onComplete;
            onComplete = null;
            callback?.Invoke();
        }

        private void UpdatePosition()
        {
            if (followTarget == null || audioSource == null) return;
            audioSource.transform.position = followTarget.position + followTarget.rotation * followOffset;
        }

        private void ApplyVolume()
        {
            if (audioSource == null) return;
            audioSource.volume = baseVolume * fade * volumeScale;
        }
    }
}
