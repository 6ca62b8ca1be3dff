/*
 * Pushes one level to every ILeveledComponent found on a GameObject, itself included, and on its
 * active children.
 */
using UnityEngine;

namespace Garrato
{
    public class LevelApplier
    {
        public static void ApplyLevel(float level, GameObject applyTo)
        {
            foreach (var leveled in applyTo.GetComponentsInChildren<ILeveledComponent>())
            {
                leveled.SetLevel(level);
            }
        }
    }
}
