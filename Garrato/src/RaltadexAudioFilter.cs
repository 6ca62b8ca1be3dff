using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// An audio effect asset that adds filter components either to a GameObject (tracked through a
    /// <see cref="RaltadexAudioFilterInstance"/>) or to a single pooled sound.
    /// </summary>
    public abstract class RaltadexAudioFilter : ScriptableObject
    {
        private readonly List<RaltadexAudioFilterInstance> instances = new List<RaltadexAudioFilterInstance>();

        /// <summary>
        /// Adds the filter to the object and hands the added components to the instance. Returns
        /// false if the filter could not be attached.
        /// </summary>
        public abstract bool AttachToObject(GameObject gameObject, RaltadexAudioFilterInstance instance);

        /// <summary>
        /// Adds the filter to one pooled sound; the components must be registered with the source,
        /// which removes them when the sound ends.
        /// </summary>
        public abstract void AttachToAudioClip(PooledAudioSource source);

        /// <summary>
        /// Remembers an instance this filter attached, so all of them can be detached when the
        /// filter asset is unloaded.
        /// </summary>
        protected void RegisterInstance(GameObject gameObject, RaltadexAudioFilterInstance instance)
        {
            if (instance == null || gameObject == null) return;
            // Instances that were detached or whose object is gone are dropped here.
            instances.RemoveAll(i => i == null || i.IsAttached(null));
            if (!instances.Contains(instance))
            {
                instances.Add(instance);
            }
        }

        /// <summary>
        /// Removes the components of every instance this filter attached.
        /// </summary>
        public void DetachAll()
        {
            foreach (RaltadexAudioFilterInstance instance in instances)
            {
                instance.Detach();
            }
            instances.Clear();
        }

        protected virtual void OnDisable()
        {
            DetachAll();
        }
    }
}
