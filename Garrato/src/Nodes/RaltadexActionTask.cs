using System;
using NodeCanvas.Framework;

namespace Garrato.Nodes
{
    /// <summary>
    /// Base of the game's action tasks; they run inside the game's flow graphs.
    /// </summary>
    [Serializable]
    public abstract class RaltadexActionTask : ActionTask
    {
    }
}
