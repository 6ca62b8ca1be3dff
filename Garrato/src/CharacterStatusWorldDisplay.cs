/*
 * Shows a character's status effects one at a time as world markers placed on it, and queues
 * effects that arrive while a marker is up. Start subscribes to the parent character's add, remove
 * and death events. An add either shows the effect at once or queues it. ShowStatusEffect
 * registers a timer whose callback, ContinueQueue, removes the marker and shows the next queued
 * effect or resets the state. markerInstance also serves as the "something is showing" flag, so
 * it, currentStatusEffect and moveQueueTimer are set and cleared together.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Garrato
{
    public class CharacterStatusWorldDisplay : MonoBehaviour
    {
        /// <summary>
        /// Instance whose marker is on screen, or null when nothing is shown; removal events are
        /// matched against it by reference.
        /// </summary>
        private StatusEffectInstance currentStatusEffect;
        /// <summary>
        /// Oldest first. It holds at most one instance per underlying effect, because
        /// OnStatusEffectAdd removes older ones before appending.
        /// </summary>
        private List<StatusEffectInstance> queuedStatusEffects = new List<StatusEffectInstance>();
        private CharacterBase character;

        [SerializeField]
        private SceneMarkerData sceneMarker = default;

        [SerializeField]
        private Vector3 offset = Vector3.zero;

        [SerializeField]
        private float showTime = default;

        private SceneMarkerData markerInstance;
        private Timer moveQueueTimer;

        void Start()
        {
            // Start expects a CharacterBase above this object; without one, the event
            // subscriptions below throw.
            character = GetComponentInParent<CharacterBase>();

            character.OnStatusEffectAdd += OnStatusEffectAdd;
            character.OnStatusEffectRemove += OnStatusEffectRemove;
            character.OnDeathEvent += OnDeathEvent;
        }

        void OnStatusEffectAdd(StatusEffectInstance statusEffect)
        {
            // A non-null marker means an effect is still showing, so the new one waits at the
            // back. Example: A is shown and the queue is [B, C]; a new instance of B leaves [C,
            // B'].
            if (markerInstance != null)
            {
                // Remove any old references to the current status effect being added.
                for (int i = queuedStatusEffects.Count - 1; i >= 0; --i)
                {
                    if (queuedStatusEffects[i].statusEffect == statusEffect.statusEffect)
                        queuedStatusEffects.RemoveAt(i);
                }

                queuedStatusEffects.Add(statusEffect);
            } else
            {
                ShowStatusEffect(statusEffect);
            }
        }

        void OnStatusEffectRemove(StatusEffectInstance statusEffect)
        {
            // Removing the shown effect cancels its timer so ContinueQueue isn't run a second
            // time, then moves on at once.
            if (currentStatusEffect == statusEffect)
            {
                if (moveQueueTimer != null)
                    moveQueueTimer.Cancel();
                ContinueQueue();
            }
            else
            {
                if (queuedStatusEffects.Contains(statusEffect))
                    queuedStatusEffects.Remove(statusEffect);
            }
        }

        void OnDeathEvent(DamageContext context)
        {
            // Death drops the marker but keeps the queue; the next add then finds no marker and
            // shows immediately.
            if (markerInstance != null)
            {
                Questing.QuestManager.Instance.RemoveMarker(markerInstance);
                if (moveQueueTimer != null)
                    moveQueueTimer.Cancel();
                moveQueueTimer = null;
                currentStatusEffect = null;
                markerInstance = null;
            }
        }

        void ShowStatusEffect(StatusEffectInstance statusEffect)
        {
            currentStatusEffect = statusEffect;
            // The marker follows the character at offset and takes the effect's icon, tinted by
            // its color or white when none is set.
            markerInstance = sceneMarker.CreateMarkerInstance();
            markerInstance.SetTarget(character, offset);
            markerInstance.sprite = statusEffect.statusEffect.statusEffectIcon;
            markerInstance.color = statusEffect.statusEffect.Color != null ? statusEffect.statusEffect.Color.color : Color.white;
            Questing.QuestManager.Instance.AddMarker(markerInstance);

            // When this timer fires, the queue advances; removing the shown effect is the other
            // way it moves on.
            moveQueueTimer = Timer.Register(showTime, ContinueQueue);
        }

        void ContinueQueue()
        {
            Questing.QuestManager.Instance.RemoveMarker(markerInstance);
            // With nothing left, all three fields are cleared so the next add is shown directly.
            if (queuedStatusEffects.Count == 0)
            {
                moveQueueTimer = null;
                currentStatusEffect = null;
                markerInstance = null;
                return;
            }

            // The oldest queued entry is shown next.
            var effect = queuedStatusEffects[0];
            queuedStatusEffects.RemoveAt(0);
            ShowStatusEffect(effect);
        }

        void OnDestroy()
        {
            // Cancels any pending advance so ContinueQueue doesn't run after this component is
            // gone.
            if (moveQueueTimer != null)
            {
                moveQueueTimer.Cancel();
            }

            Destroy(markerInstance);
        }
    }
}
