/*
 * Save payload for a character record. It holds the character's captured state, or, for an
 * asset-less record without one, its instance parameters.
 */
using System;
using UnityEngine;

namespace Garrato.RecordSystem
{
    [Serializable]
    public class CharacterRecordState : InstanceState
    {
        public CharacterBaseState characterState;
        public ParameterizedObjectState unspawnedCharacterDataParameter;
    }
}
