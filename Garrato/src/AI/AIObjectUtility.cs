/*
 * Picks the first enter point of an IAIObject that the navigator can reach, trying indices 0, 1, 2
 * in order. Each point is sampled within its own GetEnterPointDistance, with overrideCurrentPoint
 * forwarded to SamplePath. On success it returns the sampled hit position and the index; otherwise
 * it gives Vector3.zero, -1 and false.
 */
using UnityEngine;
using UnityEngine.AI;

namespace Garrato.AI
{
    public class AIObjectUtility
    {
        public static bool FindEnterPoint(Vector3 overrideCurrentPoint, IAIObject targetObject, Navigator navigator, out Vector3 enterPoint, out int enterPointIndex)
        {
            for (int i = 0; i < targetObject.GetEnterPointCount(); i++)
            {
                if (navigator.SamplePath(targetObject.GetEnterPoint(i), 
                    targetObject.GetEnterPointDistance(i), 
                    out NavigatorHit hit,
                    false,
                    overrideCurrentPoint))
                {
                    enterPoint = hit.position;
                    enterPointIndex = i;
                    return true;
                }
            }

            enterPoint = Vector3.zero;
            enterPointIndex = -1;
            return false;
        }
    }
}
