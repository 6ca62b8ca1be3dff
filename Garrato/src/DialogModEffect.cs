/*
 * Gives the target character one configured dialog statement modifier while the effect lasts.
 * CreateState adds it to the character's collection and Remove takes the same object back out.
 */
using FlowCanvas.Nodes;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    public class DialogModEffect : Effect
    {
        public Garrato.Dialog.DialogStatementModifier statementModifier;

        public override void CreateState()
        {
            if (TargetCharacter == null) { return; }
            TargetCharacter.statementModifiers.Add(statementModifier);
        }

        public override float GetAIValue(float level, StatusEffectData.AIStatusEffectType type, IEffectable target = null)
        {
            return 0f;
        }

        public override void Update()
        {

        }

        public override void Remove()
        {
            if (TargetCharacter == null) { return; }
            // Removal matches by the same object that CreateState added, so the modifier field
            // must not be replaced while the effect is active.
            TargetCharacter.statementModifiers.Remove(statementModifier);
        }
    }
}
