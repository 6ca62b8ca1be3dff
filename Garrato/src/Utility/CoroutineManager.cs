using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Utility
{
    /// <summary>
    /// Runs coroutines and per-frame callbacks for code that is not a MonoBehaviour (scriptable
    /// objects, state handlers, graph nodes, static systems). The manager creates its own hidden
    /// object on first use and keeps it across scene loads.
    /// </summary>
    [ScanClassForReload]
    public class CoroutineManager : MonoBehaviour
    {
        [ClearOnReload]
        private static CoroutineManager instance;

        [ClearOnReload(true)]
        private static List<Action> updateLoops = new List<Action>();

        [ClearOnReload(true)]
        private static List<Action> nextFrameCallbacks = new List<Action>();

        /// <summary>
        /// The running manager, created on first use.
        /// </summary>
        public static CoroutineManager Instance
        {
            get
            {
                if (instance == null)
                {
                    GameObject go = new GameObject("CoroutineManager");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<CoroutineManager>();
                }
                return instance;
            }
        }

        /// <summary>
        /// Starts a coroutine owned by the manager, so it keeps running whatever its caller does.
        /// </summary>
        public static Coroutine RunExternalCoroutine(IEnumerator routine)
        {
            if (routine == null) return null;
            return Instance.StartCoroutine(routine);
        }

        /// <summary>
        /// Calls <paramref name="action"/> after <paramref name="delay"/> seconds of game time, or of
        /// real time when <paramref name="realtime"/> is set (unaffected by pauses and time scale).
        /// A delay of zero or less calls it at once.
        /// </summary>
        public static Coroutine RunDelayingCoroutine(float delay, Action action, bool realtime = false)
        {
            return RunExternalCoroutine(DelayRoutine(delay, action, realtime));
        }

        /// <summary>
        /// Calls <paramref name="action"/> on the next frame.
        /// </summary>
        public static Coroutine RunFrameCoroutine(Action action)
        {
            return RunMultiFrameCoroutine(1, action);
        }

        /// <summary>
        /// Calls <paramref name="action"/> after <paramref name="frames"/> frames (zero or less: at once).
        /// </summary>
        public static Coroutine RunMultiFrameCoroutine(int frames, Action action)
        {
            return RunExternalCoroutine(FrameRoutine(frames, action));
        }

        /// <summary>
        /// Calls <paramref name="action"/> every frame, from the next frame on, until the returned
        /// coroutine is stopped with <see cref="StopACoroutine"/>.
        /// </summary>
        public static Coroutine RunFrameLoopCoroutine(Action action)
        {
            return RunExternalCoroutine(FrameLoopRoutine(action));
        }

        /// <summary>
        /// Stops a coroutine started through the manager. Null, or one that already ended, is ignored.
        /// </summary>
        public static void StopACoroutine(Coroutine coroutine)
        {
            if (coroutine == null || instance == null) return;
            instance.StopCoroutine(coroutine);
        }

        /// <summary>
        /// Calls <paramref name="loop"/> on every Update until it is unregistered. Registering the
        /// same callback twice calls it twice per frame.
        /// </summary>
        public static void RegisterUpdateLoop(Action loop)
        {
            if (loop == null) return;
            updateLoops.Add(loop);
            EnsureInstance();
        }

        /// <summary>
        /// Removes one registration of <paramref name="loop"/>.
        /// </summary>
        public static void UnregisterUpdateLoop(Action loop)
        {
            if (loop == null) return;
            updateLoops.Remove(loop);
        }

        /// <summary>
        /// Calls <paramref name="callback"/> once, on the next Update.
        /// </summary>
        public static void RegisterUpdateNextFrame(Action callback)
        {
            if (callback == null) return;
            nextFrameCallbacks.Add(new PendingCallback(callback, Time.frameCount).Invoke);
            EnsureInstance();
        }

        private static void EnsureInstance()
        {
            if (instance == null)
            {
                CoroutineManager unused = Instance;
            }
        }

        private void Awake()
        {
            if (instance != null && instance != this)
            {
                Destroy(gameObject);
                return;
            }
            instance = this;
        }

        private void OnDestroy()
        {
            if (instance == this) instance = null;
        }

        private void Update()
        {
            if (nextFrameCallbacks.Count > 0)
            {
                // Callbacks registered during this frame wait for the next one.
                Action[] pending = nextFrameCallbacks.ToArray();
                nextFrameCallbacks.Clear();
                foreach (Action callback in pending)
                {
                    callback();
                }
            }

            if (updateLoops.Count > 0)
            {
                // A copy, since loops may register or unregister themselves while running.
                Action[] loops = updateLoops.ToArray();
                foreach (Action loop in loops)
                {
                    loop();
                }
            }
        }

        /// <summary>
        /// A next-frame callback that stays queued while the frame it was registered in is still running.
        /// </summary>
        private class PendingCallback
        {
            private readonly Action callback;
            private readonly int frame;

            public PendingCallback(Action callback, int frame)
            {
                this.callback = callback;
                this.frame = frame;
            }

            public void Invoke()
            {
                if (Time.frameCount <= frame)
                {
                    nextFrameCallbacks.Add(Invoke);
                    return;
                }
                callback();
            }
        }

        private static IEnumerator DelayRoutine(float delay, Action action, bool realtime)
        {
            if (delay > 0f)
            {
                if (realtime)
                    yield return new WaitForSecondsRealtime(delay);
                else
                    yield return new WaitForSeconds(delay);
            }
            action?.Invoke();
        }

        private static IEnumerator FrameRoutine(int frames, Action action)
        {
            for (int i = 0; i < frames; i++)
            {
                yield return null;
            }
            action?.Invoke();
        }

        private static IEnumerator FrameLoopRoutine(Action action)
        {
            while (true)
            {
                yield return null;
                action?.Invoke();
            }
        }
    }
}
