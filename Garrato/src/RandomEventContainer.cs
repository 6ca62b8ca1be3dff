/*
 * An inspector entry that pairs a random event with an integer weight, relative to the other
 * entries in its list, and a chance from 0 to 1 that it fires once selected.
 */
using System;
using UnityEngine;

namespace Garrato
{
    [Serializable]
    public class RandomEventContainer
    {
        public RandomEvent randomEvent;
        [Tooltip("Weight that contributes to whether this event will be selected, compared to the other events in this list")]
        public int weight;
        [Tooltip("If selected, chance of it actually triggering")]
        [Range(0f, 1f)]
        public float chance = 1f;
    }
}
