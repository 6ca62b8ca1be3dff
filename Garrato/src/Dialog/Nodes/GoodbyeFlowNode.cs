/*
 * Topic node whose only change from `TopicFlowNode` is its displayed name.
 */
using UnityEngine;
using FlowCanvas;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using Sirenix.OdinInspector;
using Garrato.Nodes;
using Garrato.UI;
using SerializableCallback;

namespace Garrato.Dialog.Nodes
{
    [Color("b3ff7f")]
    public class GoodbyeFlowNode : TopicFlowNode
    {
        public override string name
        {
            get
            {
                return "➥ GOODBYE";
            }
        }
    }
}
