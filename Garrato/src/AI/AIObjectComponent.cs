/*
 * Marks a scene object as something AI characters can use, and keeps it listed with the
 * AIObjectManager from Awake until it is destroyed. Queries go through the sibling IAIObject
 * component, which is found once in Awake. The serialized tag list decides which tag searches
 * match it.
 */
using Garrato.Utility;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace Garrato.AI
{
    public class AIObjectComponent : MonoBehaviour
    {
        [Range(0.0f, 1.0f)]
        public float selectionChance = 1f;
        public float maxTimeToRun = -1;
        [SerializeField]
        private List<AIObjectTag> tags;

        public IAIObject AttachedAIObject { get; private set; }


        void Awake()
        {
            // The cached reference is what CanEnter and every manager query use; if no IAIObject
            // sits on this object it stays null, and manager queries skip the component.
            AttachedAIObject = GetComponent<IAIObject>();

            WorldSingleton<AIObjectManager>.Instance.RegisterObject(this);
        }
        void OnDestroy()
        {
            // During application quit or a reload the manager may already be gone, so
            // unregistering is skipped.
            if (WorldSingleton<AIObjectManager>.IsQuittingOrReloading) return;

            WorldSingleton<AIObjectManager>.Instance.UnregisterObject(this);
        }

        public bool CanEnter(CharacterBase character)
        {
            return AttachedAIObject.CanEnter(character);
        }
        /// <summary>
        /// With successIfNoTags set, an empty query or an untagged object matches anything; for
        /// example, query [A] against own tags [] gives true. Otherwise an empty query matches
        /// nothing.
        /// </summary>
        public bool MatchesAnyTags(List<AIObjectTag> tags, bool successIfNoTags = true)
        {
            if (successIfNoTags)
            {
                if (tags.Count == 0 || this.tags.Count == 0)
                    return true;
            }

            foreach (AIObjectTag tag in tags)
            {
                if (this.tags.Contains(tag))
                    return true;
            }

            return false;
        }
        /// <summary>
        /// An empty query returns true.
        /// </summary>
        public bool MatchesAllTags(List<AIObjectTag> tags)
        {
            foreach (AIObjectTag tag in tags)
            {
                if (!this.tags.Contains(tag))
                    return false;
            }
            return true;
        }
    }
}
