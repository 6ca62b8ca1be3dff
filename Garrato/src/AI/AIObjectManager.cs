/*
 * Keeps every registered AIObjectComponent in one list and answers spatial and tag queries over
 * it. Components add and remove themselves, and each query walks the whole list. Queries measure
 * position from the object's first enter point (index 0) and filter with MatchesAnyTags, so an
 * untagged object or an empty tag list passes. Entries whose AttachedAIObject is null are skipped
 * by every query.
 */
using Garrato;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace Garrato.AI
{
    [ScanClassForReload]
    public class AIObjectManager : WorldSingleton<AIObjectManager>
    {
        private List<AIObjectComponent> objects = new List<AIObjectComponent>();

        private void Start()
        {
            instance = this;
        }

        public void RegisterObject(AIObjectComponent component)
        {
            objects.Add(component);
        }
        public void UnregisterObject(AIObjectComponent component)
        {
            objects.Remove(component);
        }

        #region Get Objects
        /// <summary>
        /// A null area yields an empty list. The filters run in order: destroyed components,
        /// missing IAIObject, enter point 0 outside the area for this character, tags, and then the
        /// object's own CanEnter check.
        /// </summary>
        public List<AIObjectComponent> GetObjectsInArea(PackageArea area, List<AIObjectTag> tags, NonPlayerCharacter character)
        {
            if (area == null)
            {
                return new List<AIObjectComponent>();
            }

            List<AIObjectComponent> listToReturn = new List<AIObjectComponent>();

            foreach (AIObjectComponent component in objects)
            {
                // Unity's overloaded null test also catches components that were destroyed but are
                // still in the list.
                if (component == null) continue;

                if (component.AttachedAIObject == null) continue;

                if (area.IsInArea(component.AttachedAIObject.GetEnterPoint(0), character) == false)
                    continue;

                if (component.MatchesAnyTags(tags) == false)
                    continue;

                if (component.CanEnter(character) == false)
                    continue;

                listToReturn.Add(component);
            }
            return listToReturn;
        }
        public List<AIObjectComponent> GetObjectsInRadius(Vector3 position, float radius, List<AIObjectTag> tags)
        {
            // The unfiltered radius result is then filtered in place by tag.
            List<AIObjectComponent> listToReturn = GetObjectsInRadius(position, radius);

            for (int i = 0; i < listToReturn.Count; i++)
            {
                if (listToReturn[i].MatchesAnyTags(tags, true) == false)
                {
                    listToReturn.RemoveAt(i);
                    // Stepping back re-checks the element that RemoveAt shifted into slot i;
                    // without it, the element after each removal would be skipped.
                    i--;
                }
            }

            return listToReturn;
        }
        public List<AIObjectComponent> GetObjectsInRadius(Vector3 position, float radius)
        {
            List<AIObjectComponent> listToReturn = new List<AIObjectComponent>();

            foreach (AIObjectComponent component in objects)
            {
                if (component.AttachedAIObject == null) continue;

                float distance = (Vector3.Distance(component.AttachedAIObject.GetEnterPoint(0), position));

                // The test is strictly less than, so an object exactly at the radius is excluded.
                if (distance < radius)
                    listToReturn.Add(component);
            }
            return listToReturn;
        }
        /// <summary>
        /// A maximumDistance of -1 means no distance limit.
        /// </summary>
        public AIObjectComponent GetClosestObject(Vector3 position, List<AIObjectTag> tags)
        {
            return GetClosestObject(position, tags, -1f);
        }
        public AIObjectComponent GetClosestObject(Vector3 position, List<AIObjectTag> tags, float maximumDistance)
        {
            AIObjectComponent closestObject = null;
            // -1 marks that nothing has been accepted yet, so the first in-range object always
            // wins.
            float closestDistance = -1f;

            foreach (AIObjectComponent component in objects)
            {
                if (component.AttachedAIObject == null) continue;

                if (component.MatchesAnyTags(tags) == false)
                    continue;

                float distance = (Vector3.Distance(component.AttachedAIObject.GetEnterPoint(0), position));

                if (closestDistance == -1 || distance < closestDistance)
                {
                    // Example with maximumDistance 5 and objects at 7, then 3: the first fails
                    // this check and leaves closestDistance at -1, and the second is taken. Null
                    // is returned if none pass.
                    if (distance < maximumDistance || maximumDistance == -1)
                    {
                        closestDistance = distance;
                        closestObject = component;
                    }
                }
            }

            return closestObject;
        }
        #endregion
    }
}
