using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// A playable sound asset: one clip is chosen at random from the list on each play, with the
    /// asset's volume, source settings and filters. Used by animation events, UI buttons and
    /// ambient/weather loops.
    /// </summary>
    [CreateAssetMenu(menuName = "Garrato/Audio/Audio Asset")]
    public class RaltadexAudioAsset : ScriptableObject
    {
        public List<RaltadexAudioClip> clips = new List<RaltadexAudioClip>();

        [Range(0, 1)]
        public float volume = 1f;

        /// <summary>
        /// When set, settings replaces the default distances, rolloff and pitch.
        /// </summary>
        public bool customSettings;
        public AudioSourceSettings settings = new AudioSourceSettings();

        /// <summary>
        /// Filters added to every sound this asset plays.
        /// </summary>
        public List<RaltadexAudioFilter> filters = new List<RaltadexAudioFilter>();

        /// <summary>
        /// Plays without position (2D). volume is the starting value of the instance's volume
        /// (see <see cref="RaltadexAudioInstance.SetVolume"/>), on top of the asset's volume.
        /// </summary>
        public RaltadexAudioInstance Play(float volume, MixerGroup group, bool loop = false)
        {
            PooledAudioSource source = SoundManager.PlayAudio(SoundManager.PickClip(clips), group,
                this.volume, loop, customSettings ? settings : null);
            return CreateInstance(source, volume);
        }

        /// <summary>
        /// Plays at a world position (3D).
        /// </summary>
        public RaltadexAudioInstance PlayAtPoint(Vector3 position, float volume, MixerGroup group, bool loop = false)
        {
            PooledAudioSource source = SoundManager.PlayAudioAtPoint(SoundManager.PickClip(clips), position, group,
                this.volume, loop, customSettings ? settings : null);
            return CreateInstance(source, volume);
        }

        private RaltadexAudioInstance CreateInstance(PooledAudioSource source, float volume)
        {
            if (source != null)
            {
                source.SetVolumeScale(volume);
            }
            if (source != null && filters != null)
            {
                foreach (RaltadexAudioFilter filter in filters)
                {
                    if (filter != null) filter.AttachToAudioClip(source);
                }
            }
            return new RaltadexAudioInstance(this, source);
        }
    }
}
