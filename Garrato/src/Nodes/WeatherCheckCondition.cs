/*
 * Condition task that tests the current weather against a configured weather list with a
 * single-list compare method, mirroring WeatherCheck. OnCheck rejects an empty list and otherwise
 * passes the list and current weather to ListCompareMethodUtility.Check, while info builds the
 * inspector label.
 */
using ParadoxNotion.Design;
using NodeCanvas.Framework;
using UnityEngine;
using System.Collections.Generic;

using Garrato.Sky;
using Garrato.Dialog.Nodes;

namespace Garrato.Nodes 
{ 

    /// <summary>
    /// Condition-task form of the weather test, matching WeatherCheck.
    /// </summary>
    [Category("Character")]
    [Name("Weather Check")]
    public class WeatherCheckCondition : ConditionTask
    {

        public List<Weather> weathers = new List<Weather>();
        public ListCompareMethodUtility.SingleListCompareMethod compareMethod;

        protected override string info
        {
            get 
            {
                if (weathers == null || weathers.Count == 0)
                {
                    return "WEATHER NOT SET";
                }
                if (weathers.Count == 1 && weathers[0] != null)
                {
                    if (compareMethod == ListCompareMethodUtility.SingleListCompareMethod.contains)
                    {
                        // The "weather_" prefix is stripped only in the Is label; the NOT label
                        // shows the raw name.
                        return "Weather is " + weathers[0].name.Replace("weather_", "");
                    }
                    // Any compare method other than contains is labelled as NOT here.
                    return "Weather is NOT " + weathers[0].name;
                }
                // With several weathers, or a single null entry, the label falls back to the enum
                // name of compareMethod.
                return compareMethod.ToString() + " weathers ";
            }
        }
        protected override bool OnCheck()
        {
            if (weathers == null || weathers.Count == 0)
            {
                return false;
            }
            // The null-conditional gives null when no current weather is returned, and that null
            // is passed on for Check to handle.
            Weather currentWeather = WeatherManager.instance.GetCurrentWeather()?.weatherData;
            return ListCompareMethodUtility.Check(weathers, currentWeather, compareMethod);
        }
    }
}
