/*
 * Flow node that starts a configured weather through the weather manager, using the fade speed
 * from its input. Flow then continues either at once or, when waitUntilFaded is set, from a
 * delaying coroutine that is given the fade speed value.
 */
using FlowCanvas;
using FlowCanvas.Nodes;
using ParadoxNotion.Design;
using UnityEngine;

namespace Garrato.Nodes
{
    [Category("Character")]
    [Name("Set Weather Node", 0)]
    [ContextDefinedOutputs(typeof(bool))]
    public class SetWeatherNode : RaltadexFlowNode
    {
        public Sky.Weather weather;
        public bool waitUntilFaded;
        public ValueInput<float> fadeSpeed;

        FlowOutput output;
        protected override void RegisterPorts()
        {
            AddFlowInput("In", In);
            output = AddFlowOutput("Out");
            fadeSpeed = AddValueInput<float>("Fade Speed", "fade speed");
        }

        void In(Flow flow)
        {
            if (weather != null)
            {
                // The third argument is true when the fade speed is 0 or less.
                Sky.WeatherManager.instance.StartWeather(weather, fadeSpeed.value, fadeSpeed.value <= 0f);
                if (waitUntilFaded)
                {
                    // Returning here skips the immediate call, so the output fires only once, from
                    // the coroutine callback.
                    Utility.CoroutineManager.RunDelayingCoroutine(fadeSpeed.value, () =>
                    {
                        output.Call(flow);
                    }, true);
                    return;
                }
            }
            // With no weather set, flow continues at once and nothing waits.
            output.Call(flow);
        }
    }
}
