/*
 * Holds one static flag, editorForceReadOnly, false by default and shared by all code.
 */
using FlowCanvas;
using UnityEngine;

namespace Garrato.Nodes
{
    public class GraphContainerUtility
    {
        public static bool editorForceReadOnly = false;
    }
}
