// Stand-in for Unity's audio: AudioSource (playback tracked in time, nothing heard), AudioClip, AudioListener, filters, mixers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }
    public enum AudioVelocityUpdateMode { Auto = 0, Fixed = 1, Dynamic = 2 }
    public enum AudioDataLoadState { Unloaded = 0, Loading = 1, Loaded = 2, Failed = 3 }
    public enum AudioClipLoadType { DecompressOnLoad = 0, CompressedInMemory = 1, Streaming = 2 }
    public enum AudioSpeakerMode { Mono = 1, Stereo = 2, Quad = 3, Surround = 4, Mode5point1 = 5, Mode7point1 = 6, Prologic = 7 }
    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, IT = 10, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21, XMA = 22, VAG = 23, AUDIOQUEUE = 24 }
    public enum AudioReverbPreset
    {
        Off = 0, Generic = 1, PaddedCell = 2, Room = 3, Bathroom = 4, Livingroom = 5, Stoneroom = 6, Auditorium = 7, Concerthall = 8,
        Cave = 9, Arena = 10, Hangar = 11, CarpetedHallway = 12, Hallway = 13, StoneCorridor = 14, Alley = 15, Forest = 16, City = 17,
        Mountains = 18, Quarry = 19, Plain = 20, ParkingLot = 21, SewerPipe = 22, Underwater = 23, Drugged = 24, Dizzy = 25, Psychotic = 26, User = 27
    }

    /// <summary>Audio time: unscaled game time that stands still while AudioListener.pause is set.</summary>
    internal static class AudioClock
    {
        static float pausedTotal, pauseStart;
        static bool paused;
        static AudioClock() { StandIn.PlayerLoop.OnReset += () => { pausedTotal = pauseStart = 0f; paused = false; }; }
        internal static float Raw => Time.unscaledTime;
        /// <summary>
        /// While resumed, Now is Raw less the total time spent paused; while paused, it stays at
        /// pauseStart less that total. For example, pausing at Raw 5 and resuming at Raw 8 adds 3
        /// to pausedTotal, so at Raw 10, Now is 7.
        /// </summary>
        internal static float Now => paused ? pauseStart - pausedTotal : Raw - pausedTotal;
        internal static bool Paused
        {
            get => paused;
            set
            {
                if (value == paused) return;
                if (value) pauseStart = Raw; else pausedTotal += Raw - pauseStart;
                paused = value;
            }
        }
    }

    public sealed class AudioClip : Object
    {
        public delegate void PCMReaderCallback(float[] data);
        public delegate void PCMSetPositionCallback(int position);

        float[] data;
        AudioDataLoadState state = AudioDataLoadState.Loaded;

        public AudioClip() { }
        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        public bool ambisonic { get; private set; }
        public bool preloadAudioData { get; set; } = true;
        public bool loadInBackground { get; set; }
        public AudioClipLoadType loadType { get; set; }
        public AudioDataLoadState loadState => state;
        public bool isReadyToPlay => state == AudioDataLoadState.Loaded;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => Create(name, lengthSamples, channels, frequency, stream, null, null);
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback)
            => Create(name, lengthSamples, channels, frequency, stream, pcmreadercallback, null);
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback, PCMSetPositionCallback pcmsetpositioncallback)
        {
            if (channels <= 0) throw new ArgumentException("Number of channels in created clip must be greater than 0.");
            if (frequency <= 0) throw new ArgumentException("Frequency in created clip must be greater than 0.");
            if (lengthSamples <= 0) throw new ArgumentException("Length of created clip must be larger than 0.");
            var clip = new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
            clip.data = new float[(long)lengthSamples * channels];
            if (pcmreadercallback != null) pcmreadercallback(clip.data);
            return clip;
        }

        public bool LoadAudioData() { state = AudioDataLoadState.Loaded; return true; }
        public bool UnloadAudioData() { state = AudioDataLoadState.Unloaded; return true; }

        public bool GetData(float[] dst, int offsetSamples)
        {
            // A clip made without Create or SetData holds no samples here, so it reads as silence,
            // unlike Unity clips loaded from assets.
            if (data == null) { Array.Clear(dst, 0, dst.Length); return true; }
            int start = offsetSamples * channels;
            for (int i = 0; i < dst.Length; i++) dst[i] = data.Length > 0 ? data[(start + i) % data.Length] : 0f;
            return true;
        }
        public bool SetData(float[] src, int offsetSamples)
        {
            if (data == null) data = new float[(long)Math.Max(samples, 1) * channels];
            int start = offsetSamples * channels;
            for (int i = 0; i < src.Length; i++) data[(start + i) % data.Length] = src[i];
            return true;
        }
    }

    public class AudioBehaviour : Behaviour { }

    /// <summary>
    /// Plays nothing: Play marks the source playing and its time runs (scaled by pitch, in audio time)
    /// until the clip's length passes (never for loop), Stop, or Pause.
    /// </summary>
    public sealed class AudioSource : AudioBehaviour
    {
        float _volume = 1f, _pitch = 1f;
        bool playing, paused;
        float startClock, startOffset, pausedAt;
        float oneShotEnd = float.NegativeInfinity;

        public AudioClip clip { get; set; }
        public float volume { get => _volume; set => _volume = Mathf.Clamp01(value); }
        public float pitch { get => _pitch; set { float t = time; _pitch = Mathf.Clamp(value, -3f, 3f); if (playing) Restart(t); } }
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public bool spatialize { get; set; }
        public bool spatializePostEffects { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public int priority { get; set; } = 128;
        public float dopplerLevel { get; set; } = 1f;
        public float spread { get; set; }
        public float reverbZoneMix { get; set; } = 1f;
        public float panStereo { get; set; }
        public bool bypassEffects { get; set; }
        public bool bypassListenerEffects { get; set; }
        public bool bypassReverbZones { get; set; }
        public bool ignoreListenerPause { get; set; }
        public bool ignoreListenerVolume { get; set; }
        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }
        public bool isVirtual => false;

        float Clock => ignoreListenerPause ? AudioClock.Raw : AudioClock.Now;
        float Length => clip != null ? clip.length : 0f;

        float RawTime
        {
            get
            {
                if (!playing) return startOffset;
                float clock = paused ? pausedAt : Clock;
                return startOffset + Math.Max(0f, clock - startClock) * Math.Abs(_pitch);
            }
        }

        /// <summary>Playback position in seconds (wraps when looping).</summary>
        public float time
        {
            get
            {
                float t = RawTime, len = Length;
                if (len <= 0f) return 0f;
                if (loop) return t % len;
                return Math.Min(t, len);
            }
            set => Restart(Math.Max(0f, value));
        }
        public int timeSamples
        {
            get => clip != null ? (int)(time * clip.frequency) : 0;
            set => time = clip != null && clip.frequency > 0 ? (float)value / clip.frequency : 0f;
        }

        public bool isPlaying
        {
            get
            {
                if (!enabled) return false;
                if (Clock < oneShotEnd && !paused) return true;
                if (!playing || paused || clip == null) return false;
                // With no end set by PlayOneShot, a clip of 2 s played at pitch 2 from audio time
                // 10 has RawTime 1 at time 10.5 and is still playing. At time 11, RawTime reaches
                // 2, so the source reports stopped unless loop is set.
                return loop || RawTime < Length;
            }
        }

        void Restart(float offset)
        {
            startOffset = offset;
            startClock = Clock;
            if (paused) pausedAt = startClock;
        }

        public void Play()
        {
            playing = clip != null; paused = false;
            Restart(0f);
        }
        public void Play(ulong delay) => PlayDelayed(delay / 44100f);
        /// <summary>Counts as playing from now; the time starts running after the delay.</summary>
        public void PlayDelayed(float delay)
        {
            playing = clip != null; paused = false;
            startOffset = 0f; startClock = Clock + Math.Max(0f, delay);
        }
        public void PlayScheduled(double time) => PlayDelayed((float)(time - AudioSettings.dspTime));
        public void SetScheduledStartTime(double time) => PlayScheduled(time);
        /// <summary>
        /// Ignores the time in this stub, unlike Unity, which stops the source at that DSP time.
        /// </summary>
        public void SetScheduledEndTime(double time) { }
        public void Stop() { playing = false; paused = false; startOffset = 0f; oneShotEnd = float.NegativeInfinity; }
        public void Pause() { if (!paused) { pausedAt = Clock; paused = true; } }
        public void UnPause()
        {
            if (!paused) return;
            startClock += Clock - pausedAt;
            paused = false;
        }
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) { Debug.LogWarning("PlayOneShot was called with a null AudioClip."); return; }
            float pitchAbs = Math.Abs(_pitch) > 0 ? Math.Abs(_pitch) : 1f;
            // Unlike Unity, nothing plays and volumeScale is ignored. The source only counts as
            // playing until the clip's length, divided by the absolute pitch (1 when the pitch is
            // 0), has passed in audio time. Overlapping shots keep the latest end.
            oneShotEnd = Math.Max(oneShotEnd, Clock + clip.length / pitchAbs);
        }

        /// <summary>Makes a "One shot audio" object at position that plays the clip and is destroyed after it.</summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) => PlayClipAtPoint(clip, position, 1f);
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (clip == null) return;
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.spatialBlend = 1f;
            source.volume = volume;
            source.Play();
            Object.Destroy(go, clip.length * (Time.timeScale < 0.01f ? 0.01f : Time.timeScale));
        }

        /// <summary>
        /// Always fills the buffer with zeros, unlike Unity, which returns the samples the source
        /// is outputting.
        /// </summary>
        public void GetOutputData(float[] samples, int channel) { Array.Clear(samples, 0, samples.Length); }
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window) { Array.Clear(samples, 0, samples.Length); }
        public bool SetSpatializerFloat(int index, float value) => false;
        public bool GetSpatializerFloat(int index, out float value) { value = 0f; return false; }
    }

    public enum FFTWindow { Rectangular = 0, Triangle = 1, Hamming = 2, Hanning = 3, Blackman = 4, BlackmanHarris = 5 }

    public sealed class AudioListener : AudioBehaviour
    {
        static float _volume = 1f;
        public static float volume { get => _volume; set => _volume = Mathf.Clamp01(value); }
        /// <summary>While set, sources not ignoring listener pause stop advancing.</summary>
        public static bool pause { get => AudioClock.Paused; set => AudioClock.Paused = value; }
        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }
        public static void GetOutputData(float[] samples, int channel) { Array.Clear(samples, 0, samples.Length); }
        public static void GetSpectrumData(float[] samples, int channel, FFTWindow window) { Array.Clear(samples, 0, samples.Length); }
    }

    public sealed class AudioSettings
    {
        public static double dspTime => AudioClock.Now;
        public static int outputSampleRate { get; set; } = 48000;
        public static AudioSpeakerMode driverCapabilities => AudioSpeakerMode.Stereo;
        public static AudioSpeakerMode speakerMode { get; set; } = AudioSpeakerMode.Stereo;
        public static void GetDSPBufferSize(out int bufferLength, out int numBuffers) { bufferLength = 1024; numBuffers = 4; }
    }

    /// <summary>Filter settings are stored only. Setting a value switches the preset to User, as in Unity.</summary>
    public sealed class AudioReverbFilter : Behaviour
    {
        float _dry, _room = -1000f, _roomHF = -100f, _roomLF, _decay = 1.49f, _decayHF = 0.83f, _refl = -2602f, _reflDelay = 0f,
              _rev = 200f, _revDelay = 0.011f, _hf = 5000f, _lf = 250f, _diff = 100f, _dens = 100f;
        float Set(float v) { reverbPreset = AudioReverbPreset.User; return v; }

        public AudioReverbPreset reverbPreset { get; set; } = AudioReverbPreset.User;
        public float dryLevel { get => _dry; set => _dry = Set(value); }
        public float room { get => _room; set => _room = Set(value); }
        public float roomHF { get => _roomHF; set => _roomHF = Set(value); }
        public float roomLF { get => _roomLF; set => _roomLF = Set(value); }
        public float decayTime { get => _decay; set => _decay = Set(value); }
        public float decayHFRatio { get => _decayHF; set => _decayHF = Set(value); }
        public float reflectionsLevel { get => _refl; set => _refl = Set(value); }
        public float reflectionsDelay { get => _reflDelay; set => _reflDelay = Set(value); }
        public float reverbLevel { get => _rev; set => _rev = Set(value); }
        public float reverbDelay { get => _revDelay; set => _revDelay = Set(value); }
        public float hfReference { get => _hf; set => _hf = Set(value); }
        public float lfReference { get => _lf; set => _lf = Set(value); }
        public float diffusion { get => _diff; set => _diff = Set(value); }
        public float density { get => _dens; set => _dens = Set(value); }
    }

    public sealed class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;
        public float lowpassResonanceQ { get; set; } = 1f;
    }

    public sealed class AudioHighPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;
        public float highpassResonanceQ { get; set; } = 1f;
    }
}

namespace UnityEngine.Audio
{
    public enum AudioMixerUpdateMode { Normal = 0, UnscaledTime = 1 }

    /// <summary>
    /// Exposed parameters are stored by name (expose them with ExposeParameter, as the editor
    /// would; SetFloat and GetFloat fail on any other name, as in Unity); groups form a tree under
    /// "Master" (add more with CreateGroup, as the editor would); snapshots are made on first lookup.
    /// </summary>
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        readonly Dictionary<string, float> exposed = new Dictionary<string, float>();
        readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();
        readonly Dictionary<string, AudioMixerSnapshot> snapshots = new Dictionary<string, AudioMixerSnapshot>();

        public AudioMixer() { CreateGroup("Master", null); }
        public AudioMixer(string name) : this() { this.name = name; }

        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public AudioMixerUpdateMode updateMode { get; set; }
        public AudioMixerSnapshot currentSnapshot { get; internal set; }

        /// <summary>Stand-in only: exposes a parameter with the value the snapshot gives it.</summary>
        public void ExposeParameter(string name, float value) { exposed[name] = value; }

        public bool SetFloat(string name, float value) { if (name == null || !exposed.ContainsKey(name)) return false; values[name] = value; return true; }
        public bool GetFloat(string name, out float value)
        {
            value = 0f;
            if (name == null || !exposed.TryGetValue(name, out value)) return false;
            if (values.TryGetValue(name, out float set)) value = set;
            return true;
        }
        public bool ClearFloat(string name) => name != null && values.Remove(name);

        /// <summary>Stand-in only: adds a group (path "Master/.../name") under parent (Master when null).</summary>
        public AudioMixerGroup CreateGroup(string name, AudioMixerGroup parent)
        {
            if (parent == null && groups.Count > 0) parent = groups[0];
            var g = new AudioMixerGroup { name = name, audioMixer = this, path = parent != null ? parent.path + "/" + name : name };
            groups.Add(g);
            return g;
        }

        /// <summary>Groups whose path ends with or contains subPath (all groups for null or empty).</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            if (string.IsNullOrEmpty(subPath)) return groups.ToArray();
            var found = new List<AudioMixerGroup>();
            foreach (AudioMixerGroup g in groups)
                if (g.path.EndsWith(subPath, StringComparison.OrdinalIgnoreCase) || g.path.IndexOf(subPath, StringComparison.OrdinalIgnoreCase) >= 0) found.Add(g);
            return found.ToArray();
        }

        public AudioMixerSnapshot FindSnapshot(string name)
        {
            if (name == null) return null;
            // Unlike Unity, which gives null for a snapshot the mixer lacks, an unknown name makes
            // a new snapshot here and keeps it for later lookups.
            if (!snapshots.TryGetValue(name, out AudioMixerSnapshot s))
            {
                s = new AudioMixerSnapshot { name = name, audioMixer = this };
                snapshots[name] = s;
            }
            return s;
        }

        /// <summary>Switches at once to the most weighted snapshot.</summary>
        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach)
        {
            if (snapshots == null || snapshots.Length == 0) return;
            int best = 0;
            for (int i = 1; i < snapshots.Length && weights != null && i < weights.Length; i++) if (weights[i] > weights[best]) best = i;
            currentSnapshot = snapshots[best];
        }
    }

    public class AudioMixerGroup : Object
    {
        internal string path;
        public AudioMixer audioMixer { get; internal set; }
    }

    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer { get; internal set; }
        /// <summary>
        /// Switches at once and ignores timeToReach, unlike Unity, which blends to the snapshot
        /// over that time.
        /// </summary>
        public void TransitionTo(float timeToReach) { if (audioMixer != null) audioMixer.currentSnapshot = this; }
    }
}
