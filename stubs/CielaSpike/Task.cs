// Stand-in for Thread Ninja's Task (CielaSpike): runs a routine as a coroutine step by step. The game holds Ninja and TaskState itself.
using System;
using System.Collections;

namespace CielaSpike
{
    /// <summary>
    /// Wraps a routine so it can be started as a coroutine. Everything runs on the main thread here:
    /// the Ninja.JumpBack / Ninja.JumpToUnity sentinels the routine yields (sentinel objects with no data)
    /// are skipped without waiting a frame.
    /// </summary>
    public class Task : IEnumerator
    {
        private readonly IEnumerator routine;
        private object current;

        public Task(IEnumerator routine)
        {
            this.routine = routine ?? throw new ArgumentNullException(nameof(routine));
        }

        public bool IsRunning { get; private set; }
        public bool IsDone { get; private set; }
        public bool IsCancelled { get; private set; }
        public Exception Exception { get; private set; }
        public object Current => current;

        public void Cancel()
        {
            if (!IsDone) IsCancelled = true;
        }

        public bool MoveNext()
        {
            if (IsDone || IsCancelled)
            {
                IsRunning = false;
                return false;
            }
            IsRunning = true;
            while (true)
            {
                bool more;
                try
                {
                    more = routine.MoveNext();
                }
                catch (Exception e)
                {
                    Exception = e;
                    IsDone = true;
                    IsRunning = false;
                    UnityEngine.Debug.LogException(e);
                    return false;
                }
                if (!more)
                {
                    IsDone = true;
                    IsRunning = false;
                    current = null;
                    return false;
                }
                current = routine.Current;
                if (current != null && current.GetType() == typeof(object)) continue;
                return true;
            }
        }

        public void Reset()
        {
            throw new NotSupportedException("A Task cannot be reset.");
        }
    }
}
