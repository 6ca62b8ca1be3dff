// Stand-in for UnityEngine.Video: VideoClip and VideoPlayer (prepare/play/pause/stop state, time advanced each frame, loop point events).
using System;
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip, Url }
    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }
    public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }
    public enum VideoAspectRatio { NoScaling, FitVertically, FitHorizontally, FitInside, FitOutside, Stretch }
    public enum VideoTimeReference { Freerun, InternalTime, ExternalTime }

    public sealed class VideoClip : Object
    {
        public string originalPath { get; set; } = string.Empty;
        public double length { get; set; }
        public double frameRate { get; set; } = 30.0;
        public ulong frameCount => (ulong)Math.Round(length * frameRate);
        public uint width { get; set; } = 1920;
        public uint height { get; set; } = 1080;
        public ushort audioTrackCount { get; set; }
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);
        public delegate void TimeEventHandler(VideoPlayer source, double seconds);

        private static readonly List<VideoPlayer> s_Players = new List<VideoPlayer>();

        [field: NonSerialized] public event EventHandler prepareCompleted;
        [field: NonSerialized] public event EventHandler started;
        [field: NonSerialized] public event EventHandler loopPointReached;
        [field: NonSerialized] public event EventHandler seekCompleted;
        [field: NonSerialized] public event EventHandler frameDropped;
        [field: NonSerialized] public event ErrorEventHandler errorReceived;
        [field: NonSerialized] public event FrameReadyEventHandler frameReady;
        [field: NonSerialized] public event TimeEventHandler clockResyncOccurred;

        [NonSerialized] private double m_Time;
        private VideoClip m_Clip;
        private string m_Url = string.Empty;

        public VideoSource source { get; set; } = VideoSource.VideoClip;
        public VideoClip clip { get => m_Clip; set { m_Clip = value; source = VideoSource.VideoClip; isPrepared = false; } }
        public string url { get => m_Url; set { m_Url = value ?? string.Empty; source = VideoSource.Url; isPrepared = false; } }
        public bool playOnAwake { get; set; } = true;
        public bool waitForFirstFrame { get; set; } = true;
        public bool isLooping { get; set; }
        public bool skipOnDrop { get; set; } = true;
        public bool sendFrameReadyEvents { get; set; }
        public float playbackSpeed { get; set; } = 1f;
        /// <summary>
        /// These capability flags are fixed at true here; in Unity, they depend on the source and
        /// the platform.
        /// </summary>
        public bool canSetPlaybackSpeed => true;
        public bool canSetTime => true;
        public bool canStep => true;
        [field: NonSerialized] public bool isPlaying { get; private set; }
        [field: NonSerialized] public bool isPaused { get; private set; }
        [field: NonSerialized] public bool isPrepared { get; private set; }
        public VideoRenderMode renderMode { get; set; } = VideoRenderMode.MaterialOverride;
        public RenderTexture targetTexture { get; set; }
        public Camera targetCamera { get; set; }
        public float targetCameraAlpha { get; set; } = 1f;
        public Renderer targetMaterialRenderer { get; set; }
        public string targetMaterialProperty { get; set; } = "_MainTex";
        public VideoAspectRatio aspectRatio { get; set; } = VideoAspectRatio.FitHorizontally;
        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;
        public VideoTimeReference timeReference { get; set; }
        public double externalReferenceTime { get; set; }
        /// <summary>
        /// Here texture is the target texture, and only while prepared, so it is null in every
        /// render mode but RenderTexture; in Unity, it returns the texture the player is rendering
        /// into, whatever the render mode.
        /// </summary>
        public Texture texture => isPrepared ? (Texture)targetTexture : null;
        public ushort audioTrackCount => m_Clip != null ? m_Clip.audioTrackCount : (ushort)0;
        public ushort controlledAudioTrackCount { get; set; }

        private readonly Dictionary<ushort, float> m_Volumes = new Dictionary<ushort, float>();
        private readonly Dictionary<ushort, bool> m_Mutes = new Dictionary<ushort, bool>();

        public VideoPlayer() { lock (s_Players) s_Players.Add(this); }

        private void OnEnable() { if (playOnAwake && HasSource && !isPlaying) Play(); }

        private bool HasSource => source == VideoSource.VideoClip ? m_Clip != null : !string.IsNullOrEmpty(m_Url);

        /// <summary>Clip length in seconds; unknown (0) for URL sources.</summary>
        public double length => source == VideoSource.VideoClip && m_Clip != null ? m_Clip.length : 0.0;
        public double frameRate => m_Clip != null ? m_Clip.frameRate : 0.0;
        public ulong frameCount => m_Clip != null ? m_Clip.frameCount : 0;
        public uint width => m_Clip != null ? m_Clip.width : 0;
        public uint height => m_Clip != null ? m_Clip.height : 0;
        public double clockTime => m_Time;

        public double time
        {
            get => m_Time;
            // Setting time raises seekCompleted at once, inside the setter, and the new time is
            // used right away; in Unity, a seek is asynchronous and seekCompleted fires later,
            // once the player reaches the new time.
            set { m_Time = Math.Max(0.0, value); seekCompleted?.Invoke(this); }
        }

        public long frame
        {
            get => (long)Math.Floor(m_Time * (frameRate > 0 ? frameRate : 30.0));
            set => time = value / (frameRate > 0 ? frameRate : 30.0);
        }

        /// <summary>Succeeds at once when a clip or URL is set; otherwise raises errorReceived.</summary>
        public void Prepare()
        {
            if (isPrepared) return;
            if (!HasSource) { errorReceived?.Invoke(this, "VideoPlayer cannot play: no clip or URL set."); return; }
            isPrepared = true;
            prepareCompleted?.Invoke(this);
        }

        public void Play()
        {
            // Preparing here finishes inside this call, so prepareCompleted and then started fire
            // before Play returns; in Unity, Play on an unprepared player starts an asynchronous
            // prepare, and playback begins only once it completes.
            if (!isPrepared) Prepare();
            if (!isPrepared) return;
            bool wasPlaying = isPlaying;
            isPlaying = true; isPaused = false;
            if (!wasPlaying) started?.Invoke(this);
        }

        public void Pause()
        {
            if (!isPrepared) Prepare();
            isPlaying = false; isPaused = isPrepared;
        }

        public void Stop()
        {
            isPlaying = false; isPaused = false; isPrepared = false; m_Time = 0.0;
        }

        public void StepForward()
        {
            if (!isPrepared) Prepare();
            isPlaying = false; isPaused = true;
            frame = frame + 1;
        }

        public void SetDirectAudioVolume(ushort trackIndex, float volume) => m_Volumes[trackIndex] = volume;
        public float GetDirectAudioVolume(ushort trackIndex) => m_Volumes.TryGetValue(trackIndex, out var v) ? v : 1f;
        public void SetDirectAudioMute(ushort trackIndex, bool mute) => m_Mutes[trackIndex] = mute;
        public bool GetDirectAudioMute(ushort trackIndex) => m_Mutes.TryGetValue(trackIndex, out var m) && m;
        /// <summary>
        /// Track enabling is ignored here, and IsAudioTrackEnabled reports true for every track; in
        /// Unity, the enabled state is kept and read back.
        /// </summary>
        public void EnableAudioTrack(ushort trackIndex, bool enabled) { }
        public bool IsAudioTrackEnabled(ushort trackIndex) => true;

        private void Advance(float deltaTime)
        {
            if (!isPlaying) return;
            long before = frame;
            // Time always advances by the unscaled frame time multiplied by playbackSpeed, so
            // timeReference and externalReferenceTime have no effect here; in Unity, ExternalTime
            // follows externalReferenceTime.
            m_Time += deltaTime * playbackSpeed;
            if (sendFrameReadyEvents && frame != before) frameReady?.Invoke(this, frame);
            double len = length;
            if (len <= 0.0 || m_Time < len) return;
            loopPointReached?.Invoke(this);
            if (isLooping) m_Time %= len;
            else { m_Time = len; isPlaying = false; }
        }

        /// <summary>Player-loop hook: advances every playing video by the frame's (unscaled) time.</summary>
        internal static void UpdateAll(float unscaledDeltaTime)
        {
            VideoPlayer[] all;
            lock (s_Players)
            {
                s_Players.RemoveAll(p => p == null);
                all = s_Players.ToArray();
            }
            foreach (var p in all)
                if (p.enabled && p.gameObject != null && p.gameObject.activeInHierarchy) p.Advance(unscaledDeltaTime);
        }
    }
}
