/*
 * Serializable holder for a single name, editable in the inspector.
 */
using UnityEngine;

namespace Garrato.Avatar
{
    [System.Serializable]
    public class AvatarAnimationSet
    {
        public string name;
    }
}
