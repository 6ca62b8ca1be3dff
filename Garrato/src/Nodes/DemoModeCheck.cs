/*
 * Value node reporting whether showcase mode is on in the GarratoMaster singleton's build
 * settings, read again each time the output is pulled.
 */
using ParadoxNotion;
using ParadoxNotion.Design;
using UnityEngine;

using FlowCanvas;
using NodeCanvas.Framework;


namespace Garrato.Nodes
{ 
    [Category("Garrato")]
    [ExecutionPriority(1)]
    public class DemoModeCheck : RaltadexFlowNode
    {

        protected override void RegisterPorts () 
        {
            AddValueOutput<bool>("Is Demo", () => 
            {
                return MonoBehaviourSingleton<GarratoMaster>.Instance.buildSettings.showcaseMode; 
            });
        }
    }
}
