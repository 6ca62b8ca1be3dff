/*
 * Invokes a UnityEvent a set number of seconds after Trigger is called, scheduling it through
 * CoroutineManager.
 */
using UnityEngine;
using UnityEngine.Events;
using Garrato.Utility;

namespace Garrato
{
    public class DelayTrigger : MonoBehaviour
    {
        [SerializeField]
        private float delay;
        [SerializeField]
        private UnityEvent onTrigger;

        private Coroutine coroutine;

        public void Trigger()
        {
            coroutine = CoroutineManager.RunDelayingCoroutine(delay, delegate
            {
                onTrigger?.Invoke();
            }, false);
        }

        private void OnDestroy()
        {
            // Stopping the stored coroutine keeps the event from firing after this component is
            // destroyed.
            CoroutineManager.StopACoroutine(coroutine);
        }
    }
}
