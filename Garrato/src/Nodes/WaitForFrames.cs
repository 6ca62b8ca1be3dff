/*
 * Flow node that delays its In signal by frameCount frames (initially 1) using CoroutineManager,
 * then fires On Complete with a new Flow. Stopping the graph cancels the pending wait.
 */
using Garrato.Utility;
using FlowCanvas;
using ParadoxNotion.Design;
using UnityEngine;

namespace Garrato.Nodes
{
    [Name("Garrato Wait For Frames")]
    [ContextDefinedInputs(typeof(Flow))]
    [ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class WaitForFrames : RaltadexFlowNode
    {
        public override string name { get => $"Wait for {frameCount} frames"; }

        private int frameCount = 1;

        private FlowOutput onLeave;
        private Coroutine coroutine;

        protected override void RegisterPorts()
        {
            AddFlowInput("In", OnEnter);
            onLeave = AddFlowOutput("On Complete");
        }

        public override void OnGraphStoped()
        {
            if (coroutine != null)
                CoroutineManager.StopACoroutine(coroutine);
        }

        private void OnEnter(Flow f)
        {
            // Each entry overwrites coroutine, so if In fires again before completion, only the
            // newest wait can be cancelled on graph stop.
            coroutine = CoroutineManager.RunMultiFrameCoroutine(frameCount, OnLeave);
        }

        private void OnLeave()
        {
            onLeave.Call(new Flow());
        }
    }
}
