/*
 * Serializable save data keyed by map ID: each map's weather GUID and last random-change time,
 * plus the list of maps already entered.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Garrato.Sky
{
    [Serializable]
    public class WeatherState
    {
        #region VARIABLES
        public Dictionary<string, string> weatherID = new Dictionary<string, string>();
        public Dictionary<string, float> lastRandomWeatherChange = new Dictionary<string, float>();
        public List<string> enteredMaps = new List<string>();

        #endregion VARIABLES
    }
}
