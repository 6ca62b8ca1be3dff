using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// Plays <see cref="RaltadexAudioClip"/>s on a pool of AudioSources. Sounds can be flat (2D),
    /// at a point, or following a transform. Each play returns a <see cref="PooledAudioSource"/>
    /// handle, which callers keep to stop looping sounds. The mixer group picks the output group and
    /// volume multiplier from the <see cref="DefaultGameSettingsAsset"/>.
    /// </summary>
    [ScanClassForReload]
    public class SoundManager : MonoBehaviour
    {
        [ClearOnReload]
        private static SoundManager instance;

        [ClearOnReload]
        private static bool applicationQuitting;

        /// <summary>
        /// Created on first use and kept across scene loads. Null while the application quits, so
        /// nothing is created during shutdown.
        /// </summary>
        public static SoundManager Instance
        {
            get
            {
                if (instance == null && !applicationQuitting)
                {
                    instance = new GameObject("SoundManager").AddComponent<SoundManager>();
                }
                return instance;
            }
        }

        private readonly List<PooledAudioSource> activeSources = new List<PooledAudioSource>();
        private readonly Stack<AudioSource> pooledSources = new Stack<AudioSource>();
        private readonly List<Action<float>> updaters = new List<Action<float>>();

        public int GetActiveCount()
        {
            return activeSources.Count;
        }

        public int GetPooledCount()
        {
            return pooledSources.Count;
        }

        private void Awake()
        {
            if (instance != null && instance != this)
            {
                Destroy(gameObject);
                return;
            }
            instance = this;
            if (transform.parent == null)
            {
                DontDestroyOnLoad(gameObject);
            }
            GarratoSettings.AddToSettingsInstantChange(ApplyVolumeSettings);
        }

        private void OnApplicationQuit()
        {
            applicationQuitting = true;
        }

        private void OnDestroy()
        {
            if (instance != this) return;
            GarratoSettings.RemoveFromInstantChange(ApplyVolumeSettings);
            StopAll();
            instance = null;
        }

        /// <summary>
        /// Sets the game mixer's volumes, exposed under the settings' names, to the live settings'
        /// attenuations in dB: at once, on every instant change (Options' sliders, before Apply) and
        /// on every full change (the settings read at boot, Apply, Cancel).
        /// </summary>
        private void ApplyVolumeSettings()
        {
            GameSettings settings = GarratoSettings.currentGameSettings;
            DefaultGameSettingsAsset defaults = DefaultGameSettingsAsset.Instance;
            if (settings == null || defaults == null || defaults.mixer == null) return;
            defaults.mixer.SetFloat("audio_master", settings.audio_master);
            defaults.mixer.SetFloat("audio_music", settings.audio_music);
            defaults.mixer.SetFloat("audio_ambient", settings.audio_ambient);
            defaults.mixer.SetFloat("audio_sfx", settings.audio_sfx);
        }

        private void Update()
        {
            float deltaTime = Time.unscaledDeltaTime;

            // Copied first, since an updater may add or remove updaters.
            if (updaters.Count > 0)
            {
                foreach (Action<float> updater in updaters.ToArray())
                {
                    updater(deltaTime);
                }
            }

            for (int i = activeSources.Count - 1; i >= 0; i--)
            {
                if (i >= activeSources.Count) continue;
                PooledAudioSource source = activeSources[i];
                if (!source.Tick(deltaTime))
                {
                    Release(source);
                }
            }
        }

        /// <summary>
        /// Registers a callback run every frame with the unscaled delta time (used by music players,
        /// which are not components).
        /// </summary>
        internal void AddUpdater(Action<float> updater)
        {
            if (!updaters.Contains(updater)) updaters.Add(updater);
        }

        internal void RemoveUpdater(Action<float> updater)
        {
            updaters.Remove(updater);
        }

        #region Static play functions

        /// <summary>
        /// Plays one clip picked at random from the list, without position (2D).
        /// </summary>
        public static PooledAudioSource PlayAudio(List<RaltadexAudioClip> clips, MixerGroup group = MixerGroup.sfx,
            float volume = 1f, bool loop = false, AudioSourceSettings settings = null)
        {
            return PlayAudio(PickClip(clips), group, volume, loop, settings);
        }

        public static PooledAudioSource PlayAudio(RaltadexAudioClip clip, MixerGroup group = MixerGroup.sfx,
            float volume = 1f, bool loop = false, AudioSourceSettings settings = null)
        {
            if (clip == null || Instance == null) return null;
            return Instance.Play(clip, false, Vector3.zero, group, volume, loop, settings);
        }

        /// <summary>
        /// Plays one clip picked at random from the list at a fixed world position (3D).
        /// </summary>
        public static PooledAudioSource PlayAudioAtPoint(List<RaltadexAudioClip> clips, Vector3 position,
            MixerGroup group = MixerGroup.sfx, float volume = 1f, bool loop = false, AudioSourceSettings settings = null)
        {
            return PlayAudioAtPoint(PickClip(clips), position, group, volume, loop, settings);
        }

        public static PooledAudioSource PlayAudioAtPoint(RaltadexAudioClip clip, Vector3 position,
            MixerGroup group = MixerGroup.sfx, float volume = 1f, bool loop = false, AudioSourceSettings settings = null)
        {
            if (clip == null || Instance == null) return null;
            return Instance.Play(clip, true, position, group, volume, loop, settings);
        }

        /// <summary>
        /// Same as the other single-clip overload with the settings given before the loop flag.
        /// </summary>
        public static PooledAudioSource PlayAudioAtPoint(RaltadexAudioClip clip, Vector3 position,
            MixerGroup group, float volume, AudioSourceSettings settings, bool loop)
        {
            return PlayAudioAtPoint(clip, position, group, volume, loop, settings);
        }

        /// <summary>
        /// Plays one clip picked at random from the list, following the transform every frame at
        /// the given offset (turned with the transform). If the transform is destroyed a one-shot
        /// sound finishes where it was and a looping one stops.
        /// </summary>
        public static PooledAudioSource PlayAudioAtTransform(List<RaltadexAudioClip> clips, Transform target,
            Vector3 offset = default, MixerGroup group = MixerGroup.sfx, float volume = 1f, bool loop = false,
            AudioSourceSettings settings = null)
        {
            return PlayAudioAtTransform(PickClip(clips), target, offset, group, volume, loop, settings);
        }

        public static PooledAudioSource PlayAudioAtTransform(RaltadexAudioClip clip, Transform target,
            Vector3 offset = default, MixerGroup group = MixerGroup.sfx, float volume = 1f, bool loop = false,
            AudioSourceSettings settings = null)
        {
            if (clip == null || Instance == null) return null;
            if (target == null)
            {
                // Nothing to follow: a one-shot still plays at the world origin offset, a loop
                // would never be stopped by its owner, so it is skipped.
                if (loop) return null;
                return PlayAudioAtPoint(clip, offset, group, volume, false, settings);
            }
            PooledAudioSource source = Instance.Play(clip, true, target.position, group, volume, loop, settings);
            source.Follow(target, offset);
            return source;
        }

        /// <summary>
        /// Stops the sound at once. Null or already completed handles are ignored.
        /// </summary>
        public static void StopPooledClip(PooledAudioSource source)
        {
            if (source == null || source.complete) return;
            if (instance != null)
            {
                instance.Release(source);
            }
            else
            {
                source.Finish();
            }
        }

        /// <summary>
        /// A random non-null clip from the list, or null if there is none.
        /// </summary>
        public static RaltadexAudioClip PickClip(List<RaltadexAudioClip> clips)
        {
            if (clips == null || clips.Count == 0) return null;
            int start = UnityEngine.Random.Range(0, clips.Count);
            for (int i = 0; i < clips.Count; i++)
            {
                RaltadexAudioClip clip = clips[(start + i) % clips.Count];
                if (clip != null) return clip;
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Output group and volume multiplier for a mixer group, from the game settings asset.
        /// </summary>
        public static void GetMixerGroup(MixerGroup group, out UnityEngine.Audio.AudioMixerGroup mixerGroup, out float volumeMultiplier)
        {
            mixerGroup = null;
            volumeMultiplier = 1f;
            DefaultGameSettingsAsset settings = DefaultGameSettingsAsset.Instance;
            if (settings == null || settings.mixerGroups == null) return;
            foreach (DefaultGameSettingsAsset.AudioMixerGroupSelection selection in settings.mixerGroups)
            {
                if (selection != null && selection.type == group)
                {
                    mixerGroup = selection.group;
                    volumeMultiplier = selection.volumeMultiplier;
                    return;
                }
            }
        }

        private PooledAudioSource Play(RaltadexAudioClip clip, bool spatial, Vector3 position, MixerGroup group,
            float volume, bool loop, AudioSourceSettings settings)
        {
            AudioSource audioSource = GetAudioSource();
            audioSource.transform.position = position;

            GetMixerGroup(group, out UnityEngine.Audio.AudioMixerGroup mixerGroup, out float multiplier);
            audioSource.outputAudioMixerGroup = mixerGroup;
            audioSource.spatialBlend = spatial ? 1f : 0f;
            audioSource.loop = loop;
            audioSource.clip = clip.clip;

            if (settings != null)
            {
                audioSource.minDistance = settings.minDistance;
                audioSource.maxDistance = settings.maxDistance;
                audioSource.rolloffMode = settings.rolloffMode;
                audioSource.pitch = settings.pitch * clip.GetRandomPitch();
                audioSource.panStereo = settings.stereoPan;
            }
            else
            {
                DefaultGameSettingsAsset defaults = DefaultGameSettingsAsset.Instance;
                audioSource.minDistance = defaults != null ? defaults.defaultSoundMinDistance : 1f;
                audioSource.maxDistance = defaults != null ? defaults.defaultSoundMaxDistance : 500f;
                audioSource.rolloffMode = defaults != null ? defaults.defaultSoundRolloffMode : AudioRolloffMode.Logarithmic;
                audioSource.pitch = clip.GetRandomPitch();
                audioSource.panStereo = 0f;
            }

            PooledAudioSource source = new PooledAudioSource();
            source.Begin(audioSource, clip, group, volume * clip.volume * multiplier);
            audioSource.Play();
            activeSources.Add(source);
            return source;
        }

        private AudioSource GetAudioSource()
        {
            while (pooledSources.Count > 0)
            {
                AudioSource pooled = pooledSources.Pop();
                // Sources can be destroyed with the scene or by hand while pooled.
                if (pooled != null)
                {
                    pooled.gameObject.SetActive(true);
                    return pooled;
                }
            }

            GameObject go = new GameObject("Pooled Audio Source");
            go.transform.SetParent(transform, false);
            AudioSource created = go.AddComponent<AudioSource>();
            created.playOnAwake = false;
            return created;
        }

        private void Release(PooledAudioSource source)
        {
            activeSources.Remove(source);
            AudioSource audioSource = source.audioSource;
            source.Finish();
            if (audioSource != null)
            {
                audioSource.transform.SetParent(transform, false);
                audioSource.gameObject.SetActive(false);
                pooledSources.Push(audioSource);
            }
        }

        private void StopAll()
        {
            for (int i = activeSources.Count - 1; i >= 0; i--)
            {
                if (i < activeSources.Count) Release(activeSources[i]);
            }
        }
    }
}
