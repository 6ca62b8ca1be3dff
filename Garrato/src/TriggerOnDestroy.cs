/*
 * Reacts to this object being disabled or destroyed. Listed objects are unparented so they outlive
 * it, and can be destroyed later after a timer. On destroy, one random prefab is also spawned at
 * the object's position and the listed clips are played there. A timer of zero or less leaves the
 * detached objects in the scene.
 */
using Garrato.Utility;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    public class TriggerOnDestroy : MonoBehaviour
    {
        [SerializeField]
        private float destroyDetachTimer = -1;
        [SerializeField]
        private float disableDetachTimer = -1;
        [SerializeField]
        private List<GameObject> spawnOnDestroy;
        [SerializeField]
        private List<RaltadexAudioClip> clipsOnDestroy;
        [SerializeField]
        private List<GameObject> detachOnDestroy;
        [SerializeField]
        private List<GameObject> detachOnDisable;

        /// <summary>
        /// Unity also calls OnDisable on an active object just before OnDestroy, so detachOnDisable
        /// objects are released on destruction as well.
        /// </summary>
        private void OnDisable()
        {
            for (int i = 0; i < detachOnDisable.Count; i++)
            {
                // Copying lossyScale into localScale after unparenting keeps the world size,
                // because with no parent the local scale is the world scale.
                Vector3 scale = detachOnDisable[i].transform.lossyScale;
                detachOnDisable[i].transform.parent = null;
                detachOnDisable[i].transform.localScale = scale;
            }

            // Destroy after a delay!
            if (disableDetachTimer > 0 && detachOnDisable.Count > 0)
            {
                // The delay runs through CoroutineManager rather than this component, so the
                // delayed destroy can still happen after this object is gone.
                CoroutineManager.RunDelayingCoroutine(disableDetachTimer, () =>
                {
                    for (int i = 0; i < detachOnDisable.Count; i++)
                    {
                        Destroy(detachOnDisable[i]);
                    }
                }, false);
            }
        }

        private void OnDestroy()
        {
            if (spawnOnDestroy.Count > 0)
            {
                // One entry is picked at random and created unparented at this object's last
                // position.
                GameObject obj = Instantiate(spawnOnDestroy[UnityEngine.Random.Range(0, spawnOnDestroy.Count)]);
                obj.transform.position = transform.position;
            }

            for (int i = 0; i < detachOnDestroy.Count; i++)
            {
                Vector3 scale = detachOnDestroy[i].transform.lossyScale;
                detachOnDestroy[i].transform.parent = null;
                detachOnDestroy[i].transform.localScale = scale;
            }

            // Destroy after a delay!
            if (destroyDetachTimer > 0 && detachOnDestroy.Count > 0)
            {
                CoroutineManager.RunDelayingCoroutine(destroyDetachTimer, () =>
                {
                    for (int i = 0; i < detachOnDestroy.Count; i++)
                    {
                        Destroy(detachOnDestroy[i]);
                    }
                }, false);
            }

            // Audio starts last, at the position the object had when destroyed.
            SoundManager.PlayAudioAtPoint(clipsOnDestroy, transform.position);
        }
    }
}
