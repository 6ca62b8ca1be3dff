// Stand-in for Unity's coroutines, yield instructions, Invoke timers, Time and the host's frame driver (UnityEngine.StandIn.PlayerLoop).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal bool done;
        // What the coroutine waits for before its next step.
        internal object waitFor;
        internal float waitUntilTime;
        internal int waitFrame;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_WaitUntil = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntil < 0f) m_WaitUntil = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < m_WaitUntil;
                if (!wait) m_WaitUntil = -1f;
                return wait;
            }
        }
        public override void Reset() { m_WaitUntil = -1f; }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> s_All = new List<Coroutine>();
        const int PhaseFixed = 0, PhaseUpdate = 1, PhaseEndOfFrame = 2;

        public static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner == null || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + (owner != null ? owner.name : "") + "' is inactive!");
                return null;
            }
            var c = new Coroutine(owner, routine);
            s_All.Add(c);
            Step(c);
            return c;
        }

        // Advances the coroutine to its next yield and records what it waits for.
        static void Step(Coroutine c)
        {
            c.waitFor = null;
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e, c.owner); more = false; }
            if (c.done) return;
            if (!more)
            {
                Finish(c);
                // A coroutine waiting on this one resumes at once, as in Unity.
                foreach (var w in s_All.ToList()) if (!w.done && ReferenceEquals(w.waitFor, c)) Step(w);
                return;
            }
            object y = c.routine.Current;
            c.waitFrame = Time.frameCount;
            switch (y)
            {
                case WaitForSeconds w: c.waitUntilTime = Time.time + w.m_Seconds; c.waitFor = w; break;
                case Coroutine other: c.waitFor = other; break;
                case CustomYieldInstruction custom: c.waitFor = custom; break;
                case IEnumerator nested:
                    var child = new Coroutine(c.owner, nested);
                    s_All.Add(child);
                    c.waitFor = child;
                    Step(child);
                    break;
                default: c.waitFor = y; break;
            }
        }

        static void Finish(Coroutine c)
        {
            c.done = true;
            s_All.Remove(c);
        }

        static bool Ready(Coroutine c, int phase)
        {
            switch (c.waitFor)
            {
                case null: return phase == PhaseUpdate && c.waitFrame < Time.frameCount;
                case WaitForSeconds _: return phase == PhaseUpdate && c.waitFrame < Time.frameCount && Time.time >= c.waitUntilTime;
                case WaitForFixedUpdate _: return phase == PhaseFixed;
                case WaitForEndOfFrame _: return phase == PhaseEndOfFrame;
                case Coroutine other: return other.done && phase == PhaseUpdate && c.waitFrame < Time.frameCount;
                case AsyncOperation op: return op.isDone && phase == PhaseUpdate;
                case IEnumerator custom: return phase == PhaseUpdate && !custom.MoveNext();
                default: return phase == PhaseUpdate && c.waitFrame < Time.frameCount;
            }
        }

        public static void Run(int phase)
        {
            foreach (var c in s_All.ToList())
            {
                if (c.done) continue;
                if (c.owner == null || !c.owner.gameObject.activeInHierarchy) { Finish(c); continue; }
                if (Ready(c, phase)) Step(c);
            }
        }
        public static void RunFixed() => Run(PhaseFixed);
        public static void RunUpdate() => Run(PhaseUpdate);
        public static void RunEndOfFrame() => Run(PhaseEndOfFrame);

        public static void Stop(MonoBehaviour owner, Coroutine c)
        {
            if (c == null || c.owner != owner) return;
            StopTree(c);
        }
        static void StopTree(Coroutine c)
        {
            var child = c.waitFor as Coroutine;
            Finish(c);
            if (child != null && !child.done && s_All.Contains(child) && ReferenceEquals(child.owner, c.owner)) StopTree(child);
        }
        public static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var c in s_All.ToList()) if (ReferenceEquals(c.owner, owner) && ReferenceEquals(c.routine, routine)) StopTree(c);
        }
        public static void StopByName(MonoBehaviour owner, string name)
        {
            foreach (var c in s_All.ToList()) if (ReferenceEquals(c.owner, owner) && c.methodName == name) StopTree(c);
        }
        public static void StopAll(MonoBehaviour owner)
        {
            foreach (var c in s_All.ToList()) if (ReferenceEquals(c.owner, owner)) Finish(c);
        }
        public static void Reset() { s_All.Clear(); }
    }

    internal static class Invoker
    {
        sealed class Entry { public MonoBehaviour owner; public string method; public float due; public float repeat; }
        static readonly List<Entry> s_Entries = new List<Entry>();

        public static void Add(MonoBehaviour owner, string method, float time, float repeat)
        {
            s_Entries.Add(new Entry { owner = owner, method = method, due = Time.time + Math.Max(0f, time), repeat = repeat });
        }
        public static void Cancel(MonoBehaviour owner, string method) => s_Entries.RemoveAll(e => ReferenceEquals(e.owner, owner) && (method == null || e.method == method));
        public static bool IsInvoking(MonoBehaviour owner, string method) => s_Entries.Any(e => ReferenceEquals(e.owner, owner) && (method == null || e.method == method));

        public static void Run()
        {
            foreach (var e in s_Entries.ToList())
            {
                if (!s_Entries.Contains(e)) continue;
                if (e.owner == null) { s_Entries.Remove(e); continue; }
                if (Time.time < e.due) continue;
                // Invoke keeps running while the behaviour is disabled, but not while its object is inactive (as in Unity).
                if (!e.owner.gameObject.activeInHierarchy) { if (e.repeat <= 0f) s_Entries.Remove(e); continue; }
                if (e.repeat > 0f) e.due += e.repeat; else s_Entries.Remove(e);
                var mi = ScriptMethods.FindMethod(e.owner.GetType(), e.method, 0);
                if (mi == null) { Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called."); continue; }
                try { mi.Invoke(e.owner, null); }
                catch (System.Reflection.TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex, e.owner); }
            }
        }
        public static void Reset() { s_Entries.Clear(); }
    }

    public static class Time
    {
        internal static float s_Time, s_Unscaled, s_Realtime, s_LevelLoad, s_FixedTime, s_FixedUnscaled;
        internal static bool s_InFixed;
        static float s_DeltaTime, s_UnscaledDelta;
        static float s_TimeScale = 1f;

        public static float time => s_InFixed ? s_FixedTime : s_Time;
        public static double timeAsDouble => time;
        public static float deltaTime => s_InFixed ? fixedDeltaTime : s_DeltaTime;
        public static float unscaledTime => s_Unscaled;
        public static double unscaledTimeAsDouble => s_Unscaled;
        public static float unscaledDeltaTime => s_InFixed ? fixedUnscaledDeltaTime : s_UnscaledDelta;
        public static float fixedTime => s_FixedTime;
        public static double fixedTimeAsDouble => s_FixedTime;
        public static float fixedUnscaledTime => s_FixedUnscaled;
        public static float fixedUnscaledDeltaTime => s_TimeScale > 0 ? fixedDeltaTime / s_TimeScale : fixedDeltaTime;
        // Unity keeps the fixed step at 0.0001 s or more (a paused game sets it to 0).
        public static float fixedDeltaTime { get => s_FixedDeltaTime; set => s_FixedDeltaTime = Math.Max(0.0001f, value); }
        static float s_FixedDeltaTime = 0.02f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static float maximumParticleDeltaTime { get; set; } = 0.03f;
        /// <summary>
        /// Unity smooths this value over recent frames. This stub returns deltaTime unchanged.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        public static float timeScale { get => s_TimeScale; set => s_TimeScale = Math.Max(0f, value); }
        public static int frameCount { get; internal set; }
        /// <summary>
        /// This always equals frameCount here. In Unity it counts only the frames actually
        /// rendered.
        /// </summary>
        public static int renderedFrameCount => frameCount;
        /// <summary>
        /// This is the sum of the frame deltas passed to PlayerLoop.Step, not the wall clock Unity
        /// reads. WaitForSecondsRealtime, which reads it, therefore follows the simulated frames.
        /// </summary>
        public static float realtimeSinceStartup => s_Realtime;
        public static double realtimeSinceStartupAsDouble => s_Realtime;
        public static float timeSinceLevelLoad => s_Time - s_LevelLoad;
        public static double timeSinceLevelLoadAsDouble => timeSinceLevelLoad;
        public static bool inFixedTimeStep => s_InFixed;
        /// <summary>
        /// Both capture settings are only stored: BeginFrame never reads them. When they are
        /// non-zero, Unity advances time by the fixed capture step regardless of real time.
        /// </summary>
        public static float captureDeltaTime { get; set; }
        public static int captureFramerate { get; set; }

        internal static void BeginFrame(float dt)
        {
            frameCount++;
            s_UnscaledDelta = dt;
            s_DeltaTime = Math.Min(dt, maximumDeltaTime) * s_TimeScale;
            s_Unscaled += dt;
            s_Realtime += dt;
            s_Time += s_DeltaTime;
        }

        internal static void Reset()
        {
            s_Time = s_Unscaled = s_Realtime = s_LevelLoad = s_FixedTime = s_FixedUnscaled = 0f;
            s_DeltaTime = s_UnscaledDelta = 0f;
            s_TimeScale = 1f;
            s_InFixed = false;
            fixedDeltaTime = 0.02f;
            maximumDeltaTime = 1f / 3f;
            frameCount = 0;
        }
    }
}

namespace UnityEngine.StandIn
{
    // The host's (and tests') driver: runs frames of the game's player loop.
    public static class PlayerLoop
    {
        // Hooks for other engine stand-ins (physics simulation, input, animation, rendering).
        public static event Action BeforeFrame, BeforeFixedUpdate, AfterFixedUpdate, BeforeUpdate, AfterUpdate, AfterLateUpdate, EndOfFrame;
        // Called by Reset so other stand-ins can clear their own state.
        public static event Action OnReset;

        // Runs one frame: scene loads, Start, FixedUpdate steps (as many as fit the elapsed game time), Update,
        // coroutines, Invoke timers, LateUpdate, end-of-frame coroutines, then the destroy queue.
        public static void Step(float deltaTime = 1f / 60f)
        {
            Time.BeginFrame(deltaTime);
            BeforeFrame?.Invoke();
            SceneRegistry.ProcessPending();
            Lifecycle.RunStarts();

            while (Time.s_FixedTime + Time.fixedDeltaTime <= Time.s_Time + 1e-6f)
            {
                Time.s_FixedTime += Time.fixedDeltaTime;
                Time.s_FixedUnscaled += Time.fixedUnscaledDeltaTime;
                Time.s_InFixed = true;
                try
                {
                    BeforeFixedUpdate?.Invoke();
                    Lifecycle.RunUpdate(0);
                    AfterFixedUpdate?.Invoke();
                    Coroutines.RunFixed();
                }
                finally { Time.s_InFixed = false; }
            }

            BeforeUpdate?.Invoke();
            Lifecycle.RunUpdate(1);
            Invoker.Run();
            Coroutines.RunUpdate();
            AfterUpdate?.Invoke();
            RenderLoop.Tick(Time.deltaTime, Time.unscaledDeltaTime);
            Lifecycle.RunStarts();
            Lifecycle.RunUpdate(2);
            AfterLateUpdate?.Invoke();
            Coroutines.RunEndOfFrame();
            EndOfFrame?.Invoke();
            Lifecycle.FlushDestroyQueue();
        }

        // Runs frames until the given game time has passed.
        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            int frames = (int)Math.Ceiling(seconds / deltaTime - 1e-4);
            for (int i = 0; i < frames; i++) Step(deltaTime);
        }

        // Destroys every object, unloads the scenes, resets Time, so a test starts clean.
        public static void Reset()
        {
            OnReset?.Invoke();
            Coroutines.Reset();
            Invoker.Reset();
            Lifecycle.Reset();
            SceneRegistry.Reset();
            Time.Reset();
            Application.Reset();
            PlayerPrefs.Reset();
        }

        // Calls the static [RuntimeInitializeOnLoadMethod] methods of the script assemblies (those built against the
        // engine), as the player does at start-up: before the first scene loads, in Unity's order of load types, or
        // (afterSceneLoad) once it has.
        public static void RunInitializeOnLoadMethods(bool afterSceneLoad)
        {
            var order = new[] { RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
                RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad, RuntimeInitializeLoadType.AfterSceneLoad };
            string engine = typeof(PlayerLoop).Assembly.GetName().Name;
            var methods = from assembly in AppDomain.CurrentDomain.GetAssemblies()
                          where assembly.GetReferencedAssemblies().Any(a => a.Name == engine)
                          from type in LoadableTypes(assembly)
                          from method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                          let attr = method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()
                          where attr != null && (attr.loadType == RuntimeInitializeLoadType.AfterSceneLoad) == afterSceneLoad
                          orderby Array.IndexOf(order, attr.loadType)
                          select method;
            foreach (MethodInfo method in methods.ToList()) method.Invoke(null, null);
        }

        static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        // Sends OnApplicationQuit to the running scripts.
        public static void Quit() => Lifecycle.SendApplicationMessage("OnApplicationQuit", null);
        public static void Pause(bool paused) => Lifecycle.SendApplicationMessage("OnApplicationPause", paused);
        public static void Focus(bool focused) => Lifecycle.SendApplicationMessage("OnApplicationFocus", focused);
    }
}
