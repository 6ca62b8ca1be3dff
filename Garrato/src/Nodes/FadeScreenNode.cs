/*
 * On each In pulse, reads the Speed input, starts a fade to black when fadeIn is set or a fade
 * back from black otherwise, then fires Out. With waitUntilFaded, Out is deferred by 1 / Speed
 * through CoroutineManager, so Speed 2 waits 0.5; otherwise Out fires at once while the fade
 * continues.
 */
using Garrato.Utility;
using FlowCanvas;
using ParadoxNotion.Design;

namespace Garrato.Nodes
{
    [Category("Character")]
    [Name("Fade Screen")]
    public class FadeScreenNode : RaltadexFlowNode
    {
        public bool waitUntilFaded;
        public bool fadeIn;
        FlowOutput output;
        ValueInput<float> fadeSpeed;

        protected override void RegisterPorts()
        {
            AddFlowInput("In", In);
            output = AddFlowOutput("Out");

            fadeSpeed = AddValueInput<float>("Speed", "speed");
        }

        void In(Flow flow)
        {
            float Speed = fadeSpeed.value;

            if (fadeIn)
            {
                GarratoGame.instance.gameUI.FadeInToBlack(Speed);
            }
            else
            {
                GarratoGame.instance.gameUI.FadeOutFromBlack(Speed);
            }

            if (waitUntilFaded)
            {
                CoroutineManager.RunDelayingCoroutine(1 / Speed, () => output.Call(flow));
            }
            else
            {
                output.Call(flow);
            }
        }
    }
}
