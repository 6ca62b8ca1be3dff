/*
 * Provides two marker objects and extensions that wrap a routine in a Task and start that Task as
 * a coroutine.
 */
using System.Collections;
using UnityEngine;

namespace CielaSpike
{
    public static class Ninja
    {
        /// <summary>
        /// Each marker is a distinct object carrying no data, so only its reference identifies it.
        /// </summary>
        public readonly static object JumpToUnity = new object();
        public readonly static object JumpBack = new object();
    }

    public static class ThreadNinjaMonoBehaviourExtensions
    {
        public static Coroutine StartCoroutineAsync(this MonoBehaviour behaviour, IEnumerator routine, out Task task)
        {
            task = new Task(routine);
            return behaviour.StartCoroutine(task);
        }

        public static Coroutine StartCoroutineAsync(this MonoBehaviour behaviour, IEnumerator routine)
        {
            Task task;
            return behaviour.StartCoroutineAsync(routine, out task);
        }
    }
}
