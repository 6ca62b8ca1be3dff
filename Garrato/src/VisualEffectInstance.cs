using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// What playing a VisualEffect produced: the spawned prefab and the pooled audio source of its
    /// sound, each null when the effect has none. The default value stands for "nothing played".
    /// </summary>
    public struct VisualEffectInstance
    {
        public GameObject prefab;
        public PooledAudioSource audioSource;

        public VisualEffectInstance(GameObject prefab, PooledAudioSource audioSource)
        {
            this.prefab = prefab;
            this.audioSource = audioSource;
        }

        public bool IsPlaying => prefab != null || audioSource != null;
    }
}
