/*
 * NPCSpawner variant that reports PlayerRecord as its record type.
 */
using Garrato.RecordSystem;
using UnityEngine;

namespace Garrato
{
    [ExecuteInEditMode]
    public class PlayerSpawner : NPCSpawner
    {
        public override System.Type RecordType => typeof(PlayerRecord);
    }
}
