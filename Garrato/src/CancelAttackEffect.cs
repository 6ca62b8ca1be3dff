/*
 * On application, may interrupt the attack the target character is currently making. The chance
 * depends on the level, and nothing is kept afterwards.
 */
using Garrato.Animation;
using FlowCanvas.Nodes;
using System;
using UnityEngine;

namespace Garrato
{
    public class CancelAttackEffect : Effect
    {
        public LeveledFloat chance = new LeveledFloat(1, 0);

        public override void CreateState()
        {
            // Random.value falls in [0,1], so a chance of 0.3 goes on only for rolls up to 0.3 and
            // a chance of 1 always goes on. A target that is not a character is skipped. Only
            // attacking or aiming hand states are cancelled; any other hand state makes both casts
            // null and nothing happens.
            if (TargetCharacter == null || UnityEngine.Random.value > chance.GetValue(Level)) { return; }

            //There is no way to call cancel through an interface
            var itemHandInstance = TargetCharacter.CurrentItemHandStateHandler;

            ((itemHandInstance as AttackingItemHandStateHandler))?.CancelAttack();
            ((itemHandInstance as AimingItemHandStateHandler))?.CancelAttack();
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

        }

    }
}
