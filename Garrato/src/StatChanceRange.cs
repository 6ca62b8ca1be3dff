/*
 * Serializable float bounds; GetRandomValue draws a Unity float from valueStart to valueEnd, both
 * inclusive.
 */
using System;
using Garrato.Item;
using UnityEngine;

namespace Garrato
{
    [Serializable]
    public class StatChanceRange
    {
        public float valueStart;
        public float valueEnd;

        public float GetRandomValue()
        {
            return UnityEngine.Random.Range(valueStart, valueEnd);
        }
    }
}
