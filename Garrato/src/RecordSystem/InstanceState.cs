/*
 * Save payload that adds an instance's transform to the base record state.
 */
using System;
using UnityEngine;

namespace Garrato.RecordSystem
{
    [Serializable]
    public class InstanceState : RecordState
    {
        public InstanceTransform transform;
    }
}
