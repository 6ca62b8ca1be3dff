/*
 * On creation for a target, makes a copy of the configured hand object and logs an error every
 * time. Remove calls Destroy on the copy if one was made.
 */
using System;
using UnityEngine;

namespace Garrato
{
    public class SimpleSpellObjectEffect : Effect
    {
        public SimpleSpellHandObject handObject = new SimpleSpellHandObject();

        private SimpleSpellHandObject spawnedHandObject;

        public override void CreateState()
        {
            if (TargetCharacter == null)
                return;

            spawnedHandObject = new SimpleSpellHandObject(handObject);
            Debug.LogError("Simple Spell Object is Not supported, idk why I made this");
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
            if (spawnedHandObject != null)
            {
                spawnedHandObject.Destroy();
            }
        }
    }
}
