/*
 * Generic base that shows queued data items one at a time through an AnimatedUI. QueueData
 * enqueues an item and, if the target is inactive or waiting is disabled, does one of three
 * things: starts a hide animation, waits for the load screen to close, or applies the next item at
 * once. Each completed hide advances the queue, because the AnimatedUI getter subscribes
 * AdvanceQueue to OnHideComplete on first use. AdvanceQueue hands one item to the subclass's
 * ApplyData and, if it reports changes, turns the target off and on.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.UI
{
    public abstract class QueuedUI<T> : MonoBehaviour
    {
        [SerializeField] protected AnimatedUI animatedUI;
        [SerializeField] protected bool disableWaitOnQueue;
        [SerializeField] protected bool animateOnQueueWhenEnabled;
        protected Queue<T> queuedData = new Queue<T>();
        /// <summary>
        /// Set while subscribed to OnLoadScreenDisable, so queueing several items during one load
        /// screen subscribes only once.
        /// </summary>
        bool waitingForLoadscreen;

        private bool hookedIntoAnimHide;

        protected abstract bool ApplyData(T data);
        
        /// <summary>
        /// The hide hook is attached on the first read through this property. QueueData reaches it
        /// through TargetObject before calling Hide on the field directly.
        /// </summary>
        private AnimatedUI AnimatedUI
        {
            get
            {
                if (!this.hookedIntoAnimHide && this.animatedUI != null)
                {
                    animatedUI.OnHideComplete += this.AdvanceQueue;
                    this.hookedIntoAnimHide = true;
                }

                return this.animatedUI;
            }
        }

        private GameObject TargetObject => this.AnimatedUI.gameObject;

        public void QueueData(T data)
        {
            queuedData.Enqueue(data);
            // When the target is active and waiting is enabled, the item only sits in the queue
            // until a later AdvanceQueue, such as the next hide completion.
            if (!TargetObject.gameObject.activeInHierarchy || disableWaitOnQueue)
            {

                // Hiding first lets the hide-complete hook apply the new item after the animation.
                if (TargetObject.gameObject.activeInHierarchy && animateOnQueueWhenEnabled)
                {
                    animatedUI.Hide();
                }
                else if (GarratoGame.instance.isLoadScreenEnabled)
                {
                    if (!waitingForLoadscreen)
                    {
                        waitingForLoadscreen = true;
                        GarratoGame.OnLoadScreenDisable += OnLoadScreenDisable;
                    }
                }
                else
                {
                    AdvanceQueue();
                }
            }
        }

        /// <summary>
        /// Unsubscribes itself and applies one queued item; any further items wait for later
        /// advances.
        /// </summary>
        void OnLoadScreenDisable()
        {
            GarratoGame.OnLoadScreenDisable -= OnLoadScreenDisable;
            waitingForLoadscreen = false;
            AdvanceQueue();
        }

        protected void AdvanceQueue()
        {
            // With an empty queue, extra hide completions do nothing.
            if (queuedData.Count == 0)
            {
                return;
            }
            var data = queuedData.Dequeue();
            bool updatedFields = ApplyData(data);
            if (updatedFields)
            {
                // Deactivating and then reactivating re-runs the OnDisable and OnEnable callbacks
                // of components on the target.
                TargetObject.gameObject.SetActive(false);
                TargetObject.gameObject.SetActive(true);
            }
        }

    }
}
