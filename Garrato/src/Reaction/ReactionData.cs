/*
 * Context passed with a reaction: an object, a position, a character, a hand item, and a
 * string-keyed dictionary for other values.
 */
using Garrato.Item;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Reaction
{
    public struct ReactionData
    {
        public GameObject gameObject;
        public Vector3 position;
        public CharacterBase character;
        public HandItem item;

        public Dictionary<string, object> otherData;
    }
}
