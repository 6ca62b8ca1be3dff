/*
 * Keeps a list of callbacks sorted by ascending importance and calls each non-null one every
 * LateUpdate, so lower values run first.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Garrato.Animation
{
    public class AnimationUpdator : MonoBehaviour
    {
        private struct AnimationUpdate
        {
            public System.Action function;
            public int importance;
        }

        private List<AnimationUpdate> animationUpdates = new List<AnimationUpdate>();

        public void Register(System.Action updateFunction, int importance)
        {
            AnimationUpdate update;
            update.function = updateFunction;
            update.importance = importance;
            
            animationUpdates.Add(update);
            // OrderBy is stable, so callbacks with equal importance keep their registration order;
            // the whole list is rebuilt on every Register.
            animationUpdates = animationUpdates.OrderBy(o => o.importance).ToList();
        }

        public void Unregister(System.Action updateFunction)
        {
            for (int i = 0; i < animationUpdates.Count; i++)
            {
                // Delegate equality matches the same method on the same target; only the first
                // match is removed.
                if (animationUpdates[i].function == updateFunction)
                {
                    animationUpdates.RemoveAt(i);
                    return;
                }
            }
        }

        public void LateUpdate()
        {
            for (int i = 0; i < animationUpdates.Count; i++)
            {
                if (animationUpdates[i].function != null) animationUpdates[i].function();
            }
        }
    }
}
