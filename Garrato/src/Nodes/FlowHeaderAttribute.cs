/*
 * Field attribute flagged as a decorator (isDecorator true, priority 1) that carries header text,
 * an optional subheader, an alignment and a horizontal-line flag.
 */
using ParadoxNotion;
using ParadoxNotion.Design;
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace Garrato.Nodes
{
    [AttributeUsage(AttributeTargets.Field)]
    public class FlowHeaderAttribute : DrawerAttribute
    {
        public override bool isDecorator { get { return true; } }
        public override int priority { get { return 1; } }

        public string header;
        public string subheader;
        public TextAlignment textAlignment;
        public bool horizontalLine;

        /// <summary>
        /// Defaults give no subheader, left alignment and a horizontal line drawn.
        /// </summary>
        public FlowHeaderAttribute(string header, string subheader = null, TextAlignment textAlignment = TextAlignment.Left, bool horizontalLine = true)
        {
            this.header = header;
            this.subheader = subheader;
            this.textAlignment = textAlignment;
            this.horizontalLine = horizontalLine;
        }
    }
}
