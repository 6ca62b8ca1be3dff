/*
 * Holds an ObjectFlowGraph container with an extra tag string; Copy lets the base build an
 * instance of this type, then copies the tag across.
 */
using System;
using UnityEngine;

namespace Garrato.Nodes
{
    [Serializable]
    public class CharacterGraphContainer : GraphContainer<ObjectFlowGraph>
    {
        public string tag;
        public override GraphContainer<ObjectFlowGraph> Copy()
        {
            CharacterGraphContainer copy = (CharacterGraphContainer)base.Copy();
            copy.tag = this.tag;
            return copy;
        }
    }
}
