/*
 * A serializable graph connection that holds an optional custom offset and a state-connection
 * flag, which defaults to true.
 */
using NodeCanvas.Framework;
using System;
using UnityEngine;

namespace Garrato.Dialog
{
    [Serializable]
    public class DialogConnection : Connection
    {
        public bool customOffset = false;
        public float offset;

        public bool isStateConnection = true;
    }
}
