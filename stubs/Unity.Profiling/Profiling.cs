// Stand-in for Unity's profiler APIs: Unity.Profiling (ProfilerMarker, ProfilerRecorder) and UnityEngine.Profiling (Profiler, Sampler, Recorder); samples are really timed per name.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Unity.Profiling
{
    public enum ProfilerCategoryColor { Render, Scripts, BurstJobs, Other, Physics, Animation, Audio, AudioJob, AudioUpdateJob, Lighting, GC, VSync, Memory, Internal, UI, Build, Input }

    public struct ProfilerCategory
    {
        public string Name { get; }
        public ProfilerCategory(string name) { Name = name; }
        public static ProfilerCategory Render => new ProfilerCategory("Render");
        public static ProfilerCategory Scripts => new ProfilerCategory("Scripts");
        public static ProfilerCategory Memory => new ProfilerCategory("Memory");
        public static ProfilerCategory Physics => new ProfilerCategory("Physics");
        public static ProfilerCategory Animation => new ProfilerCategory("Animation");
        public static ProfilerCategory Ai => new ProfilerCategory("AI");
        public static ProfilerCategory Audio => new ProfilerCategory("Audio");
        public static ProfilerCategory Loading => new ProfilerCategory("Loading");
        public static ProfilerCategory Gui => new ProfilerCategory("GUI");
        public static ProfilerCategory Internal => new ProfilerCategory("Internal");
        public override string ToString() => Name;
    }

    public struct ProfilerMarker
    {
        private readonly string m_Name;

        public ProfilerMarker(string name) { m_Name = name; }
        /// <summary>
        /// The category is ignored in this stub, so every marker is timed only by name; Unity files
        /// the marker's samples under that category.
        /// </summary>
        public ProfilerMarker(ProfilerCategory category, string name) { m_Name = name; }

        public string Name => m_Name;
        public void Begin() => UnityEngine.Profiling.ProfilerSamples.Begin(m_Name);
        public void Begin(UnityEngine.Object contextUnityObject) => Begin();
        public void End() => UnityEngine.Profiling.ProfilerSamples.End(m_Name);
        public AutoScope Auto() => new AutoScope(m_Name);

        public struct AutoScope : IDisposable
        {
            private readonly string m_Name;
            internal AutoScope(string name) { m_Name = name; UnityEngine.Profiling.ProfilerSamples.Begin(name); }
            public void Dispose() => UnityEngine.Profiling.ProfilerSamples.End(m_Name);
        }
    }

    public enum ProfilerRecorderOptions { None = 0, Default = 24 }

    /// <summary>Reads the per-frame time of a named sample.</summary>
    public struct ProfilerRecorder : IDisposable
    {
        private string m_Name;
        public bool Valid => m_Name != null;
        public bool IsRunning { get; private set; }
        public long LastValue => m_Name == null ? 0 : UnityEngine.Profiling.ProfilerSamples.Get(m_Name).lastNanoseconds;
        public long CurrentValue => m_Name == null ? 0 : UnityEngine.Profiling.ProfilerSamples.Get(m_Name).nanoseconds;
        public double LastValueAsDouble => LastValue;
        /// <summary>
        /// Count is 1 for any live recorder whatever was sampled, whereas Unity gives the number of
        /// samples held in the recorder's buffer.
        /// </summary>
        public int Count => m_Name == null ? 0 : 1;

        /// <summary>
        /// capacity and options are ignored, so one value per name is kept; Unity keeps up to
        /// capacity samples as the options ask.
        /// </summary>
        public ProfilerRecorder(string statName, int capacity = 1, ProfilerRecorderOptions options = ProfilerRecorderOptions.Default)
        {
            m_Name = statName; IsRunning = true;
        }

        public ProfilerRecorder(ProfilerCategory category, string statName, int capacity = 1, ProfilerRecorderOptions options = ProfilerRecorderOptions.Default)
            : this(statName, capacity, options) { }

        public static ProfilerRecorder StartNew(ProfilerCategory category, string statName, int capacity = 1, ProfilerRecorderOptions options = ProfilerRecorderOptions.Default)
            => new ProfilerRecorder(statName, capacity, options);

        public void Start() => IsRunning = true;
        public void Stop() => IsRunning = false;
        /// <summary>
        /// Reset does nothing here; Unity clears the samples the recorder has collected.
        /// </summary>
        public void Reset() { }
        public void Dispose() { m_Name = null; IsRunning = false; }
    }
}

namespace UnityEngine.Profiling
{
    /// <summary>Per-name sample timing, with the previous frame kept for recorders.</summary>
    internal static class ProfilerSamples
    {
        internal sealed class Entry
        {
            public long nanoseconds, lastNanoseconds;
            public int count, lastCount;
            public readonly Stack<long> starts = new Stack<long>();
        }

        private static readonly Dictionary<string, Entry> s_Entries = new Dictionary<string, Entry>();
        private static readonly Stack<string> s_Open = new Stack<string>();

        internal static Entry Get(string name)
        {
            name = name ?? string.Empty;
            lock (s_Entries)
            {
                if (!s_Entries.TryGetValue(name, out var e)) s_Entries[name] = e = new Entry();
                return e;
            }
        }

        internal static void Begin(string name)
        {
            if (!Profiler.enabled) return;
            var e = Get(name);
            lock (e) e.starts.Push(Stopwatch.GetTimestamp());
            lock (s_Open) s_Open.Push(name);
        }

        internal static void End(string name)
        {
            if (!Profiler.enabled) return;
            var e = Get(name);
            lock (e)
            {
                if (e.starts.Count == 0) return;
                long ticks = Stopwatch.GetTimestamp() - e.starts.Pop();
                e.nanoseconds += (long)(ticks * (1e9 / Stopwatch.Frequency));
                e.count++;
            }
            lock (s_Open) if (s_Open.Count > 0) s_Open.Pop();
        }

        internal static void EndLast()
        {
            string name;
            lock (s_Open) { if (s_Open.Count == 0) return; name = s_Open.Peek(); }
            End(name);
        }

        /// <summary>Hook for the player loop: moves this frame's totals to "last frame".</summary>
        internal static void EndFrame()
        {
            lock (s_Entries)
                foreach (var e in s_Entries.Values)
                    lock (e) { e.lastNanoseconds = e.nanoseconds; e.lastCount = e.count; e.nanoseconds = 0; e.count = 0; }
        }
    }

    public enum ProfilerArea { CPU, GPU, Rendering, Memory, Audio, Video, Physics, Physics2D, NetworkMessages, NetworkOperations, UI, UIDetails, GlobalIllumination }

    public static class Profiler
    {
        public static bool supported => true;
        public static bool enabled { get; set; } = true;
        public static bool enableBinaryLog { get; set; }
        public static string logFile { get; set; }
        public static int maxUsedMemory { get; set; } = 1 << 28;
        private static uint s_TempAllocatorSize = 256 * 1024;

        public static void BeginSample(string name) => ProfilerSamples.Begin(name);
        public static void BeginSample(string name, Object targetObject) => ProfilerSamples.Begin(name);
        public static void EndSample() => ProfilerSamples.EndLast();
        public static void BeginThreadProfiling(string threadGroupName, string threadName) { }
        public static void EndThreadProfiling() { }
        /// <summary>
        /// Areas cannot be switched off in this stub: SetAreaEnabled is ignored and GetAreaEnabled
        /// always gives true, while Unity keeps each area's state.
        /// </summary>
        public static void SetAreaEnabled(ProfilerArea area, bool enabled) { }
        public static bool GetAreaEnabled(ProfilerArea area) => true;

        /// <summary>
        /// These figures come from the .NET garbage collector, not from Unity's native memory
        /// manager, which is what Unity's own methods report.
        /// </summary>
        public static long GetTotalAllocatedMemoryLong() => GC.GetTotalMemory(false);
        public static long GetTotalReservedMemoryLong() => GC.GetGCMemoryInfo().TotalCommittedBytes;
        public static long GetTotalUnusedReservedMemoryLong() => Math.Max(0, GetTotalReservedMemoryLong() - GetTotalAllocatedMemoryLong());
        public static long GetMonoHeapSizeLong() => GC.GetGCMemoryInfo().HeapSizeBytes;
        public static long GetMonoUsedSizeLong() => GC.GetTotalMemory(false);
        public static long GetAllocatedMemoryForGraphicsDriver() => 0;
        public static long GetRuntimeMemorySizeLong(Object o) => 0;
        public static uint GetTempAllocatorSize() => s_TempAllocatorSize;
        public static bool SetTempAllocatorRequestedSize(uint size) { s_TempAllocatorSize = size; return true; }
    }

    public class Recorder
    {
        private readonly string m_Name;
        internal Recorder(string name) { m_Name = name; }
        public bool isValid => m_Name != null;
        public bool enabled { get; set; } = true;
        public long elapsedNanoseconds => enabled ? ProfilerSamples.Get(m_Name).lastNanoseconds : 0;
        public int sampleBlockCount => enabled ? ProfilerSamples.Get(m_Name).lastCount : 0;
        public long gpuElapsedNanoseconds => 0;
        public int gpuSampleBlockCount => 0;
        public void FilterToCurrentThread() { }
        public void CollectFromAllThreads() { }
        public static Recorder Get(string samplerName) => new Recorder(samplerName);
    }

    public class Sampler
    {
        public string name { get; }
        internal Sampler(string name) { this.name = name; }
        /// <summary>Any named sampler is valid; unknown names simply never record time.</summary>
        public bool isValid => !string.IsNullOrEmpty(name);
        public Recorder GetRecorder() => new Recorder(name);
        public static Sampler Get(string name) => new Sampler(name);
        /// <summary>
        /// GetNames leaves the list empty and returns 0; Unity fills it with every sampler name and
        /// returns how many.
        /// </summary>
        public static int GetNames(List<string> names) { names?.Clear(); return 0; }
    }

    public sealed class CustomSampler : Sampler
    {
        private CustomSampler(string name) : base(name) { }
        public static CustomSampler Create(string name, bool collectGpuData = false) => new CustomSampler(name);
        public void Begin() => ProfilerSamples.Begin(name);
        public void Begin(Object targetObject) => ProfilerSamples.Begin(name);
        public void End() => ProfilerSamples.End(name);
    }
}
