/*
 * Runs the subclass Update once per frame between StartLoopUpdate and StopLoopUpdate. It uses an
 * external coroutine that yields before each call, so the first Update comes a frame after
 * starting.
 */
using System.Collections;
using UnityEngine;

namespace Garrato
{
    [System.Serializable]
    public abstract class UpdatingSpellEffect : SpellEffect
    {
        protected abstract void Update();
        private Coroutine updateCoroutine;
        protected void StartLoopUpdate()
        {
            updateCoroutine = Utility.CoroutineManager.RunExternalCoroutine(CoroutineUpdate());
        }
        protected void StopLoopUpdate()
        {
            if(updateCoroutine != null)
            Utility.CoroutineManager.StopACoroutine(updateCoroutine);
        }
        private IEnumerator CoroutineUpdate()
        {
            while(true)
            {
                yield return null;
                Update();
            }
        }

    }
}
