namespace Garrato
{
    /// <summary>
    /// A playing <see cref="RaltadexAudioAsset"/>. Its volume can be changed while it plays (e.g.
    /// by day and night curves) and it can be faded out or stopped.
    /// </summary>
    public class RaltadexAudioInstance
    {
        public readonly RaltadexAudioAsset asset;

        /// <summary>
        /// Pooled sound carrying the asset's clip; null if the asset had nothing to play.
        /// </summary>
        public readonly PooledAudioSource source;

        private bool fadingOut;

        public RaltadexAudioInstance(RaltadexAudioAsset asset, PooledAudioSource source)
        {
            this.asset = asset;
            this.source = source;
        }

        public bool Complete => source == null || source.complete;

        public RaltadexAudioClip Clip => source != null ? source.clip : null;

        /// <summary>
        /// Sets the volume, 0 to 1, on top of the asset's own volume. Ignored once a fade out has
        /// started, so the fade is not undone.
        /// </summary>
        public void SetVolume(float volume)
        {
            if (fadingOut || Complete) return;
            source.SetVolumeScale(volume);
        }

        /// <summary>
        /// Fades to silence at speed (full volume per second) and then stops.
        /// </summary>
        public void FadeOut(float speed)
        {
            if (Complete) return;
            fadingOut = true;
            source.FadeOut(speed);
        }

        public void Stop()
        {
            SoundManager.StopPooledClip(source);
        }
    }
}
