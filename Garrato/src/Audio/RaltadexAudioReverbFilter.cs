using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace Garrato.Audio
{
    /// <summary>
    /// A prefab-referenced UnityEngine Reverb Filter.
    /// Unity audio reverb filters are special, and tricky to set up from code.
    /// However copying their values is quite simple, so in this filter we attach a
    /// prefab containing a tailored filter and clone its settings in real-time.
    /// </summary>
    [CreateAssetMenu(menuName = "Garrato/Audio/Filters/Reverb Filter")]
    public class RaltadexAudioReverbFilter : RaltadexAudioFilter
    {
        /// <summary>
        /// Template object. It must carry an AudioReverbFilter, whose settings are copied onto
        /// every target.
        /// </summary>
        public GameObject prefabReference;

        /// <summary>
        /// Returns true if this instance already owns the target or a new filter was added. Returns
        /// false, leaving the target untouched, if it already has some other reverb filter.
        /// </summary>
        public override bool AttachToObject(GameObject gameObject, RaltadexAudioFilterInstance instance)
        {
            // Skip if already attached by this filter
            if (instance.IsAttached(gameObject)) return true;
            // Skip if the target already has a filter attached
            if (gameObject.GetComponent<AudioReverbFilter>()) return false;

            // Add a reverb filter component
            AudioReverbFilter filter = gameObject.AddComponent<AudioReverbFilter>();

            // Copy parameters from prefab
            AudioReverbFilter prefab = prefabReference.GetComponent<AudioReverbFilter>();
            CopyFrom(filter, prefab);

            // The added component is handed to the instance so it is tracked alongside the target
            // object.
            instance.Attach(gameObject, new List<Component>() { filter });

            RegisterInstance(gameObject, instance);
            return true;
        }

        /// <summary>
        /// Pooled-sound variant. The new filter is registered with the pooled source rather than
        /// with a filter instance.
        /// </summary>
        public override void AttachToAudioClip(PooledAudioSource source)
        {
            if (source.audioSource.GetComponent<AudioReverbFilter>()) return;

            // Add a reverb filter component
            AudioReverbFilter filter = source.audioSource.gameObject.AddComponent<AudioReverbFilter>();

            // Copy parameters from prefab
            AudioReverbFilter prefab = prefabReference.GetComponent<AudioReverbFilter>();
            CopyFrom(filter, prefab);

            source.RegisterComponent(filter);
        }

        /// <summary>
        /// Copies every exposed field. The filter stays disabled during the copy and is enabled
        /// only after the last value is set, so it never runs with a partial set.
        /// </summary>
        private static void CopyFrom(AudioReverbFilter target, AudioReverbFilter otherFilter)
        {
            target.enabled = false; // Must be manually set as unity is stupid sometimes
            // The preset goes first so the explicit values assigned below are the ones that
            // remain.
            target.reverbPreset = otherFilter.reverbPreset;
            target.dryLevel = otherFilter.dryLevel;
            target.room = otherFilter.room;
            target.roomHF = otherFilter.roomHF;
            target.decayTime = otherFilter.decayTime;
            target.decayHFRatio = otherFilter.decayHFRatio;
            target.reflectionsLevel = otherFilter.reflectionsLevel;
            target.reverbLevel = otherFilter.reverbLevel;
            target.reverbDelay = otherFilter.reverbDelay;
            target.hfReference = otherFilter.hfReference;
            target.lfReference = otherFilter.lfReference;
            target.diffusion = otherFilter.diffusion;
            target.density = otherFilter.density;
            target.enabled = true;
        }
    }
}
