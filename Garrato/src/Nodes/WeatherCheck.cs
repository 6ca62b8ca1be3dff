/*
 * Value node that compares the current weather against a list of weathers using a single-value
 * list comparison.
 */
using System.Collections.Generic;
using ParadoxNotion;
using ParadoxNotion.Design;
using UnityEngine;

using FlowCanvas;
using NodeCanvas.Framework;
using Garrato.Sky;
using Garrato.Dialog.Nodes;

namespace Garrato.Nodes
{ 
    [Category("Garrato")]
    [ExecutionPriority(1)]
    public class WeatherCheck : RaltadexFlowNode
    {
        public ListCompareMethodUtility.SingleListCompareMethod compareMethod;
        public List<Weather> weathers = new List<Weather>();

        protected override void RegisterPorts () 
        {
            AddValueOutput<bool>("Passes", ()=> { return PassesCheck(); });
        }
        private bool PassesCheck()
        {
            // An empty list fails before the weather is even read.
            if (weathers == null || weathers.Count == 0)
            {
                return false;
            }
            // This is null when the manager has no current weather, and it is still passed to the
            // comparison.
            Weather currentWeather = WeatherManager.instance.GetCurrentWeather()?.weatherData;
            return ListCompareMethodUtility.Check(weathers, currentWeather, compareMethod);
        }
    }
}
