/*
 * Value node exposing the current world time and date from TimeManager, read fresh each time a
 * port is pulled.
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
    public class GetTime : RaltadexFlowNode
    {

        protected override void RegisterPorts () 
        {


            AddValueOutput<WorldTime>("World Time", ()=> 
            { 
                return TimeManager.Instance.GetWorldTime(); 
            }, "worldtimeobj");
            // Each label is shared by two ports that differ in type; their IDs, not their labels,
            // tell them apart for connections.
            AddValueOutput<float>("World Time", ()=> 
            { 
                return TimeManager.Instance.GetTime(); 
            }, "worltimefloat");

            AddValueOutput<WorldDate>("World Date", ()=> 
            { 
                return TimeManager.Instance.GetWorldDate(); 
            }, "fullworldtimeobj");
            AddValueOutput<double>("World Date", ()=> 
            { 
                return TimeManager.Instance.GetWorldDateFloat(); 
            }, "fullworldtime");

        }
    }
}
