/*
 * Outputs whether the player has interacted with the referenced character, read from the spawned
 * character's blackboard or, when not spawned, from its cached blackboard state under
 * "playerInteractedWith". invert flips every result, including the no-data case.
 */
using FlowCanvas;
using ParadoxNotion.Design;
using UnityEngine;

namespace Garrato.Nodes
{
    [Category("Character")]
    [Name("Has Interacted With")]
    [ExecutionPriority(1)]
    public class HasInteractedWithNode : FlowNode
    {
        public CharacterGraphRef characterReference = new CharacterGraphRef(GlobalCharacterSelection.DialogNPC);
        public bool invert;

        protected override void RegisterPorts()
        {
            AddValueOutput<bool>("Value", "", HasInteractedWith);
        }

        bool HasInteractedWith()
        {
            Garrato.RecordSystem.CharacterRecord record = characterReference.GetRecord(this);

            if (record == null || (record.SpawnedCharacter == null && record.CachedCharacterState == null))
                return invert;

            // A spawned character wins over cached state; a missing or false variable falls
            // through to return invert.
            if (record.SpawnedCharacter != null)
            {
                if (record.SpawnedCharacter.blackboard.ContainsVariable<bool>("playerInteractedWith") && record.SpawnedCharacter.blackboard.GetValue<bool>("playerInteractedWith") == true)
                {
                    return !invert;
                }
            }
            else
            {
                if (record.CachedCharacterState != null && record.CachedCharacterState.blackboardState.TryGetValue("playerInteractedWith", out BlackboardWrapper.BlackboardValueState output))
                {
                    // Returns the stored value XOR invert: true with invert off gives true, true
                    // with invert on gives false.
                    if ((bool)output.value == invert)
                        return false;
                    else
                        return true;
                }
            }

            return invert;
        }
    }
}
