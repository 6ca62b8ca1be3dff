/*
 * Tracks which element components touch this one through trigger and collision callbacks, and
 * drives the subclass hooks for enter, exit, change and a periodic tick. Each detected component
 * is cached per GameObject, added once to interactingElements and subscribed to its change event;
 * an exit removes it and unsubscribes. A coroutine started in Start prunes destroyed entries and
 * calls OnElementTick on each remaining one every second. Because a reactor is itself an
 * ElementComponent, other reactors can detect it too.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    namespace ChemistryEngine
    {
        public class ElementReactor : ElementComponent
        {
            /// <summary>
            /// Caches the GetComponent result per GameObject, including null for objects that have
            /// no component, so repeat contacts skip the lookup.
            /// </summary>
            private Dictionary<GameObject, ElementComponent> cachedElements = new Dictionary<GameObject, ElementComponent>();

            private List<ElementComponent> interactingElements = new List<ElementComponent>();
            /// <summary>
            /// Seconds between ticks. The WaitForSeconds built from it is created once and reused
            /// on every loop.
            /// </summary>
            private float tickUpdate = 1;
            private WaitForSeconds tickUpdateWait;

            private void Start()
            {
                StartCoroutine(UpdateTick());
            }

            private IEnumerator UpdateTick()
            {
                tickUpdateWait = new WaitForSeconds(tickUpdate);
                while(true)
                {
                    // Unity's overloaded == treats destroyed components as null, so this drops
                    // components whose objects were destroyed while touching.
                    interactingElements.RemoveAll(element => element == null);
                    for(int i = 0; i < interactingElements.Count; i++)
                    {
                        OnElementTick(interactingElements[i]);
                    }

                    yield return tickUpdateWait;
                }
            }

            protected virtual void OnElementExit(ElementComponent elementComponent, Collision collision = null) { }
            protected virtual void OnElementEnter(ElementComponent elementComponent, Collision collision = null) { }

            protected virtual void OnElementTick(ElementComponent elementComponent) { }
            protected virtual void OnElementChange(ElementComponent elementComponent) { }

            private void OnElementChangeInternal(ElementComponent elementComponent)
            {
                // The this != null check uses Unity's destroyed-object test, so a destroyed or
                // inactive reactor ignores change events from components it is still subscribed
                // to.
                if(this != null && isActiveAndEnabled)
                {
                    OnElementChange(elementComponent);
                }
            }

            private void OnTriggerEnter(Collider other)
            {
                ElementComponent element = null;

                if (cachedElements.ContainsKey(other.gameObject))
                {
                    element = cachedElements[other.gameObject];
                }
                else
                {
                    element = other.gameObject.GetComponent<ElementComponent>();
                    cachedElements[other.gameObject] = element;
                }

                // Skips objects without a component, this reactor itself, components that refuse
                // this reactor and components already tracked, so touching through several
                // colliders fires OnElementEnter only once.
                if (element != null && element != this && element.AllowReaction(this) && interactingElements.Contains(element) == false)
                {
                    interactingElements.Add(element);
                    // Subscribing lets a change in the other component reach OnElementChange for
                    // as long as the contact lasts.
                    element.OnElementChangeEvent += OnElementChangeInternal;

                    OnElementEnter(element);
                }
            }

            private void OnTriggerExit(Collider other)
            {
                // Objects that were never seen on entry have no cache entry, so their exits are
                // ignored.
                if(cachedElements.ContainsKey(other.gameObject) == false)
                {
                    return;
                }

                ElementComponent element = cachedElements[other.gameObject];

                if (element != null && element != this && interactingElements.Contains(element))
                {
                    interactingElements.Remove(element);
                    element.OnElementChangeEvent -= OnElementChangeInternal;
                    OnElementExit(element);
                }
            }

            private void OnCollisionEnter(Collision collision)
            {
                ElementComponent element = null;

                if (cachedElements.ContainsKey(collision.gameObject))
                {
                    element = cachedElements[collision.gameObject];
                } 
                else
                {
                    element = collision.gameObject.GetComponent<ElementComponent>();
                    cachedElements[collision.gameObject] = element;
                }
                
                // Unlike the trigger path, AllowReaction is not checked here, and the Collision is
                // passed on to OnElementEnter.
                if (element != null && element != this && interactingElements.Contains(element) == false)
                {            
                    interactingElements.Add(element);
                    element.OnElementChangeEvent += OnElementChangeInternal;

                    OnElementEnter(element, collision);
                }
            }

            private void OnCollisionExit(Collision collision)
            {
                if (cachedElements.ContainsKey(collision.gameObject) == false)
                {
                    return;
                }

                ElementComponent element = cachedElements[collision.gameObject];

                if (element != null && element != this && interactingElements.Contains(element))
                {                    
                    interactingElements.Remove(element);
                    element.OnElementChangeEvent -= OnElementChangeInternal;
                    OnElementExit(element, collision);
                }
            }
        }
    }
}
