/*
 * Routes messages from senders to listeners through two separate static registries. The legacy one
 * keys by a message's exact runtime type. It wraps each Action<T> in an Action<object> that casts
 * with as, so delegates of different types can be stored together and still be found again by the
 * original delegate. The typed one keeps untyped objects per Type, and each SendMessage overload
 * picks how to invoke each stored object by testing it against delegate shapes. Both registries
 * are created on the first add; sends and removes before that return without effect.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Garrato
{
    [ScanClassForReload]
    public class MessagingSystem
    {
        /// <summary>
        /// Keyed by message type, then by the delegate itself, so a delegate can be removed by
        /// reference.
        /// </summary>
        [ClearOnReload]
        private static Dictionary<System.Type, Dictionary<object, System.Action<object>>> registeredLegacyListeners;
        /// <summary>
        /// Entries keep registration order, and that is the order in which listeners are invoked.
        /// </summary>
        [ClearOnReload]
        private static Dictionary<System.Type, List<object>> registeredListeners;

        /// <summary>
        /// Clears only legacy listeners. Typed listeners remain registered.
        /// </summary>
        public static void CleanupListeners()
        {
            // Dropping the whole dictionary means the next AddLegacyListener rebuilds it from
            // empty, and any send before then returns at once.
            registeredLegacyListeners = null;
        }

        public static void AddLegacyListener<T>(System.Action<T> action) where T : class
        {
            if (registeredLegacyListeners == null)
            {
                registeredLegacyListeners =
                    new Dictionary<System.Type, Dictionary<object, System.Action<object>>>();
            }

            if (!registeredLegacyListeners.ContainsKey(typeof(T)))
            {
                registeredLegacyListeners[typeof(T)] = new Dictionary<object, System.Action<object>>();
            }

            // Re-adding the same delegate replaces its wrapper, so it is never called twice.
            registeredLegacyListeners[typeof(T)][action] = (v) => action(v as T);
        }

        public static void RemoveLegacyListener<T>(System.Action<T> action) where T : class
        {
            if (registeredLegacyListeners == null)
            {
                return;
            }
            
            if (registeredLegacyListeners.ContainsKey(typeof(T)))
            {
                // Dictionary lookup uses delegate equality, which compares target and method, so a
                // fresh method-group delegate for the same method and instance finds the entry.
                registeredLegacyListeners[typeof(T)].Remove(action);
            }
        }

        /// <summary>
        /// The message must be non-null, because its runtime type selects the listeners.
        /// </summary>
        public static void SendLegacyMessage(object message)
        {
            if (registeredLegacyListeners == null)
            {
                return;
            }
            
            // Matches the exact runtime type only. Listeners for a base type do not receive
            // subclasses.
            if (registeredLegacyListeners.ContainsKey(message.GetType()))
            {
                // Iterating a copy lets a listener add or remove legacy listeners during the send
                // without invalidating the enumeration; such changes take effect on the next send.
                foreach (var i in new List<KeyValuePair<object, System.Action<object>>>(
                             registeredLegacyListeners[message.GetType()]))
                {
                    i.Value?.Invoke(message);
                }
            }
        }

        /// <summary>
        /// Unlike the overloads with parameters, this tries only a parameterless Action; an
        /// Action&lt;object[]&gt; or any other entry is logged as an error.
        /// </summary>
        public static void SendMessage<T>() where T : IMessage
        {
            if (registeredListeners == null)
            {
                return;
            }
            
            if (registeredListeners.ContainsKey(typeof(T)))
            {
                foreach (var i in new List<object>(registeredListeners[typeof(T)]))
                {
                    // A null entry fails every is test and falls through to the error log.
                    if (i is System.Action action)
                    {
                        action?.Invoke();
                        continue;
                    }

                    Debug.LogError(
                        $"MessagingSystem :: Failed to Send Message for {i} of message type {typeof(T).Name}");
                }
            }
        }

        /// <summary>
        /// Each listener is tried in turn: first the exact signature, then an object[] form, then a
        /// parameterless action. Anything else is logged as an error.
        /// </summary>
        public static void SendMessage<TParam0>(System.Type messageType, TParam0 param0)
        {
            if (registeredListeners == null)
            {
                return;
            }
            
            if (registeredListeners.ContainsKey(messageType))
            {
                foreach (var i in new List<object>(registeredListeners[messageType]))
                {
                    // Delegate contravariance applies only to reference types: sending a string
                    // matches an Action<object> listener here, but sending an int does not, so it
                    // falls through to the later shapes.
                    if (i is System.Action<TParam0> onData)
                    {
                        onData?.Invoke(param0);
                        continue;
                    }

                    // When TParam0 is itself object[], an Action<object[]> has already matched
                    // above and receives the array unwrapped rather than nested.
                    if (i is System.Action<object[]> onArgsData)
                    {
                        onArgsData?.Invoke(new object[]{param0});
                        continue;
                    }

                    // The parameterless form discards the payload.
                    if (i is System.Action action)
                    {
                        action?.Invoke();
                        continue;
                    }

                    Debug.LogError(
                        $"MessagingSystem :: Failed to Send Message for {i} of message type {messageType.Name}");
                }
            }
        }

        public static void SendMessage<TParam0, TParam1>(System.Type messageType, TParam0 param0, TParam1 param1)
        {
            if (registeredListeners == null)
            {
                return;
            }
            
            if (registeredListeners.ContainsKey(messageType))
            {
                foreach (var i in new List<object>(registeredListeners[messageType]))
                {
                    if (i is System.Action<TParam0, TParam1> onData)
                    {
                        onData?.Invoke(param0, param1);
                        continue;
                    }

                    // For example, param0 1 and param1 "a" arrive as object[]{1, "a"}, in
                    // parameter order.
                    if (i is System.Action<object[]> onArgsData)
                    {
                        onArgsData?.Invoke(new object[]{param0, param1});
                        continue;
                    }

                    if (i is System.Action action)
                    {
                        action?.Invoke();
                        continue;
                    }

                    Debug.LogError(
                        $"MessagingSystem :: Failed to Send Message for {i} of message type {messageType.Name}");
                }
            }
        }

        public static void SendMessage<TParam0, TParam1, TParam2>(System.Type messageType, TParam0 param0, TParam1 param1,
            TParam2 param2)
        {
            if (registeredListeners == null)
            {
                return;
            }
            
            if (registeredListeners.ContainsKey(messageType))
            {
                foreach (var i in new List<object>(registeredListeners[messageType]))
                {
                    // The tests run in the same order as in the one- and two-parameter overloads;
                    // only a matching Action<TParam0, TParam1, TParam2> receives the values typed.
                    if (i is System.Action<TParam0, TParam1, TParam2> onData)
                    {
                        onData?.Invoke(param0, param1, param2);
                        continue;
                    }

                    if (i is System.Action<object[]> onArgsData)
                    {
                        onArgsData?.Invoke(new object[]{param0, param1, param2});
                        continue;
                    }

                    if (i is System.Action action)
                    {
                        action?.Invoke();
                        continue;
                    }

                    Debug.LogError(
                        $"MessagingSystem :: Failed to Send Message for {i} of message type {messageType.Name}");
                }
            }
        }

        /// <summary>
        /// T serves only as the key; the parameterised sends take a Type, so pass typeof(T) there
        /// to reach listeners added here.
        /// </summary>
        public static void AddListener<T>(object action) where T : IMessage
        {
            AddListener(typeof(T), action);    
        }

        /// <summary>
        /// The action's shape is not checked here; a delegate that matches none of the send
        /// overloads' tests only shows up as a logged error when a message is sent.
        /// </summary>
        public static void AddListener(System.Type type, object action)
        {
            if (registeredListeners == null)
            {
                registeredListeners = new Dictionary<System.Type, List<object>>();
            }
            
            if (!registeredListeners.ContainsKey(type))
            {
                registeredListeners[type] = new List<object>();
            }

            // Lists allow duplicates, so adding the same delegate twice invokes it twice. Remove
            // drops one entry per call.
            registeredListeners[type].Add(action);
        }

        public static void RemoveListener<T>(object action) where T : IMessage
        {
            RemoveListener(typeof(T), action);    
        }

        public static void RemoveListener(System.Type type, object action)
        {
            if (registeredListeners == null)
            {
                return;
            }
            
            if (registeredListeners.ContainsKey(type))
            {
                // List.Remove drops the first equal entry and ignores an absent one; an emptied
                // list stays in the dictionary.
                registeredListeners[type].Remove(action);
            }
        }
    }
}
