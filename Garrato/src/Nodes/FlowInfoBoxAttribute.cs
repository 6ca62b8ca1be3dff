/*
 * Field decorator attribute carrying info-box text and a HelpBoxMessageType, which defaults to
 * None; the relationship nodes here attach it to their source character field.
 */
using ParadoxNotion;
using ParadoxNotion.Design;
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace Garrato.Nodes
{
    [AttributeUsage(AttributeTargets.Field)]
    public class FlowInfoBoxAttribute : DrawerAttribute
    {
        public override bool isDecorator { get { return true; } }
        public override int priority { get { return 1; } }

        public string content;
        public HelpBoxMessageType messageType;

        public FlowInfoBoxAttribute(string content, HelpBoxMessageType messageType = HelpBoxMessageType.None)
        {
            this.content = content;
            this.messageType = messageType;
        }
    }
}
