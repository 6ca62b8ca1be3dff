/*
 * Plays one clip through the sound manager at start, then each frame moves the pooled source to
 * the spline point nearest the current listener, so the sound follows the listener along the
 * curve.
 */
using BezierSolution;
using UnityEngine;

namespace Garrato.Audio
{
    [RequireComponent(typeof(BezierSpline))]
    public class SplineAudioPlayer : MonoBehaviour
    {
        [SerializeField] private RaltadexAudioClip clip;
        [SerializeField] private float volume = 1f;
        [SerializeField] private bool looped = true;
        [SerializeField] private MixerGroup mixerGroup;

        private BezierSpline spline;
        private PooledAudioSource source;

        private void Start()
        {
            spline = GetComponent<BezierSpline>();
            if (clip == null || spline == null) return;
            // Playback starts only once; if the clip or spline is missing, source stays null and
            // Update does nothing.
            source = SoundManager.PlayAudioAtPoint(clip, transform.position, mixerGroup, volume, null, looped);
        }

        private void Update()
        {
            if (CameraManager.CurrentListener == null || source == null || source.complete) return;
            source.audioSource.transform.position = spline.FindNearestPointTo(CameraManager.CurrentListener.transform.position, 100f);
        }

        private void OnDestroy()
        {
            // Source is still null here when Start returned early.
            SoundManager.StopPooledClip(source);
        }
    }
}
