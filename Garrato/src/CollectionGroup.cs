/*
 * Passes Step and Randomize on to every child from GetChildren, so one call drives the whole group
 * in child order.
 */
using UnityEngine;

namespace Garrato
{
    public class CollectionGroup : Collection
    {
        public override void Step(int step)
        {
            foreach (var child in GetChildren())
            {
                child.Step(step);
            }
        }

        public override void Randomize()
        {
            foreach (var child in GetChildren())
            {
                child.Randomize();
            }
        }
    }
}
