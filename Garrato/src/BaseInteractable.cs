using System;
using System.Collections.Generic;
using Garrato.AI;
using Garrato.Avatar;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// An object characters can use, such as a chair or a workstation: one user at a time, entered
    /// from one of its enter points, and reservable by AI characters (targeting) before they walk
    /// there. Subclasses add what happens on Enter and Exit.
    /// </summary>
    public class BaseInteractable : MonoBehaviour, IAIObject
    {
        /// <summary>
        /// Where a character walks to before entering (enterPoint) and where it is put when it
        /// leaves (leavePoint), both relative to the object. sampleDistance is how far from the
        /// enter point the navigator may look for a reachable spot.
        /// </summary>
        [Serializable]
        public class InteractionPoint
        {
            public TeleportTransform enterPoint = new TeleportTransform();
            public TeleportTransform leavePoint = new TeleportTransform();
            public float sampleDistance = 1f;
        }

        [Tooltip("Where the user is placed while using the object, relative to it")]
        public TeleportTransform teleportPoint = new TeleportTransform();
        public InteractionPoint[] points = new InteractionPoint[0];

        [SerializeField]
        private CharacterAvatar.LookAtMode lookAtMode = CharacterAvatar.LookAtMode.head;

        /// <summary>
        /// The character using the object, or null.
        /// </summary>
        [NonSerialized]
        public CharacterBase user;

        /// <summary>
        /// Index of the enter point the current user came in by.
        /// </summary>
        [NonSerialized]
        public int currentIndex;

        private readonly List<CharacterBase> targetingCharacters = new List<CharacterBase>();

        public CharacterAvatar.LookAtMode LookAtMode => lookAtMode;

        public bool IsBeingUsed => user != null;

        public bool IsBeingTargeted
        {
            get
            {
                targetingCharacters.RemoveAll(c => c == null);
                return targetingCharacters.Count > 0;
            }
        }

        public int GetEnterPointCount()
        {
            return points == null ? 0 : points.Length;
        }

        /// <summary>
        /// The enter point in world space.
        /// </summary>
        public Vector3 GetEnterPoint(int index)
        {
            return transform.TransformPoint(points[index].enterPoint.position);
        }

        public float GetEnterPointDistance(int index)
        {
            return points[index].sampleDistance;
        }

        /// <summary>
        /// Takes the object for the character; whoever entered reserves it no longer needs to
        /// target it.
        /// </summary>
        public virtual void Enter(CharacterBase character, int enterPointIndex)
        {
            user = character;
            currentIndex = Mathf.Clamp(enterPointIndex, 0, Mathf.Max(0, GetEnterPointCount() - 1));
            targetingCharacters.Remove(character);
        }

        /// <summary>
        /// Frees the object when the leaving character is its user.
        /// </summary>
        public virtual void Exit(CharacterBase character)
        {
            if (user == character)
            {
                user = null;
            }
        }

        public virtual bool CanEnter(CharacterBase character)
        {
            return !IsBeingUsedBySomeoneElse(character);
        }

        public void StartTargeting(CharacterBase character)
        {
            if (character != null && !targetingCharacters.Contains(character))
            {
                targetingCharacters.Add(character);
            }
        }

        public void StopTargeting(CharacterBase character)
        {
            targetingCharacters.Remove(character);
        }

        public bool IsBeingTargetedBySomeoneElse(CharacterBase character)
        {
            targetingCharacters.RemoveAll(c => c == null);
            foreach (CharacterBase targeting in targetingCharacters)
            {
                if (targeting != character)
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsBeingUsedBySomeoneElse(CharacterBase character)
        {
            return user != null && user != character;
        }

        protected virtual void OnDrawGizmosSelected()
        {
            if (teleportPoint != null)
            {
                Gizmos.color = Color.cyan;
                Gizmos.DrawWireSphere(transform.TransformPoint(teleportPoint.position), 0.2f);
            }
            if (points == null) return;
            foreach (InteractionPoint point in points)
            {
                if (point == null) continue;
                Gizmos.color = Color.green;
                Gizmos.DrawWireSphere(transform.TransformPoint(point.enterPoint.position), 0.15f);
                Gizmos.color = Color.red;
                Gizmos.DrawWireSphere(transform.TransformPoint(point.leavePoint.position), 0.15f);
            }
        }
    }
}
