/*
 * Serializable int bounds; GetRandomValue returns a Unity int from valueStart up to, excluding,
 * valueEnd.
 */
using System;
using Garrato.Item;
using UnityEngine;

namespace Garrato
{
    [Serializable]
    public class StatRange
    {
        public int valueStart;
        public int valueEnd;

        public float GetRandomValue()
        {
            return UnityEngine.Random.Range(valueStart, valueEnd);
        }
    }
}
