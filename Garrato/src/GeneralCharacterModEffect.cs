/*
 * Applies a configurable set of stat changes to the target character while the effect lasts. Each
 * stat has its own CharacterMod object that is off unless enabled. On CreateState each enabled mod
 * stores the current level and registers its ModFunction in the matching stat stack, and Remove
 * unregisters each one from the same stack. Movement, gravity, attack speed and experience apply
 * to any character. AI disabling, view distance and angle, and yelling apply only to non-player
 * characters.
 */
using FlowCanvas.Nodes;
using System;
using UnityEngine;

namespace Garrato
{
    public class GeneralCharacterModEffect : Effect
    {
        /// <summary>
        /// Generic wrapper around one modifier stack. The value type T sets which stacks it can be
        /// registered in, and subclasses define the math in ModFunction.
        /// </summary>
        [Serializable]
        public class CharacterMod<T>
        {
            /// <summary>
            /// Off by default, so a fresh mod registers nothing.
            /// </summary>
            public bool enable;
            /// <summary>
            /// Read by the float, int and Vector3 subclasses to choose between adding and
            /// multiplying; the bool subclass ignores it.
            /// </summary>
            public bool addition = true;
            /// <summary>
            /// Passed as is to RegisterMod; unregistering does not use it.
            /// </summary>
            public int index = -1;

            /// <summary>
            /// Set when the mod is registered, so later level changes do not reach an already
            /// registered mod.
            /// </summary>
            protected float level;

            protected virtual bool ShowAdditionBool
            {
                get
                {
                    return true;
                }
            }

            /// <summary>
            /// Does nothing if disabled or if the stack is null; otherwise it stores the level and
            /// registers ModFunction.
            /// </summary>
            public void TryRegister(float level,EventStack<T> stack)
            {
                if (!enable)
                {
                    return;
                }
                if (stack == null)
                {
                    return;
                }
                this.level = level;
                // Registers the virtual ModFunction method group. Unregistering passes the same
                // method of the same object, which lets the stack match it.
                stack.RegisterMod(ModFunction, index);
            }

            /// <summary>
            /// Checks only enable, so an enabled mod expects a non-null stack here.
            /// </summary>
            public void TryUnregister(EventStack<T> stack)
            {
                if (enable)
                {
                    stack.UnregisterMod(ModFunction);
                }
            }

            /// <summary>
            /// The base version returns the input unchanged.
            /// </summary>
            protected virtual T ModFunction(T input) { return input; }
        }

        /// <summary>
        /// Example: addition with value 1 turns 5 into 6; with addition off and value 1.2, 5
        /// becomes 6.
        /// </summary>
        [Serializable]
        public class CharacterModFloat : CharacterMod<float>
        {
            public LeveledFloat value = new LeveledFloat(1, 1);

            protected override float ModFunction(float input)
            {
                if (addition)
                {
                    return input + value.GetValue(level);
                }
                else
                {
                    return input * value.GetValue(level);
                }
            }
        }

        /// <summary>
        /// Ignores the input and returns the set value, so enabling this mod forces the flag to
        /// that value.
        /// </summary>
        [Serializable]
        public class CharacterModBool : CharacterMod<bool>
        {
            public bool value;

            protected override bool ModFunction(bool input)
            {
                return value;
            }
        }

        /// <summary>
        /// Integer version of the float math; for example, multiplying 3 by 2 gives 6.
        /// </summary>
        [Serializable]
        public class CharacterModInt : CharacterMod<int>
        {
            public LeveledInt value = new LeveledInt(1, 1);

            protected override int ModFunction(int input)
            {
                if (addition)
                {
                    return input + value.GetValue(level);
                }
                else
                {
                    return input * value.GetValue(level);
                }
            }
        }

        /// <summary>
        /// Multiplication works per component. Example: gravity (0, -9.8, 0) times (1, 0.5, 1)
        /// gives (0, -4.9, 0).
        /// </summary>
        [Serializable]
        public class CharacterModVector3 : CharacterMod<Vector3>
        {
            public LeveledVector3 value = new LeveledVector3(Vector3.one, Vector3.one);

            protected override Vector3 ModFunction(Vector3 input)
            {
                if (addition)
                {
                    return input + value.GetValue(level);
                }
                else
                {
                    Vector3 val = value.GetValue(level);
                    return new Vector3(val.x * input.x, val.y * input.y, val.z * input.z);
                }
            }
        }



        /// <summary>
        /// Each field targets one stack in CreateState; the names are matched to stacks only by
        /// those calls.
        /// </summary>
        public CharacterModFloat modifyMoveSoundIntensity = new CharacterModFloat();
        public CharacterModFloat modifyCarryWeight = new CharacterModFloat();
        public CharacterModFloat modifyBaseSpeed = new CharacterModFloat();
        public CharacterModFloat modifyRunSpeed = new CharacterModFloat();
        public CharacterModFloat modifyWalkSpeed = new CharacterModFloat();
        public CharacterModFloat modifyCrouchSpeed = new CharacterModFloat();
        public CharacterModFloat modifyJumpSpeed = new CharacterModFloat();
        public CharacterModVector3 modifyGravity = new CharacterModVector3();
        public CharacterModFloat modifyAttackSpeed = new CharacterModFloat();


        public CharacterModBool modifyDisableAI = new CharacterModBool();
        public CharacterModFloat yellingMultiplier = new CharacterModFloat();
        public CharacterModFloat npcViewDistanceMultiplier = new CharacterModFloat();

        public CharacterModFloat npcViewAngleMultiplier = new CharacterModFloat();

        public CharacterModFloat experienceMultiplier = new CharacterModFloat();

        /// <summary>
        /// Level is read once here and stored by every enabled mod.
        /// </summary>
        public override void CreateState()
        {
            if (TargetCharacter == null) { return; }

            modifyCrouchSpeed.TryRegister(Level, TargetCharacter.Stats.ModifyCrouchSpeed);
            modifyWalkSpeed.TryRegister(Level, TargetCharacter.Stats.ModifyWalkSpeed);
            modifyRunSpeed.TryRegister(Level, TargetCharacter.Stats.ModifyRunSpeed);
            modifyMoveSoundIntensity.TryRegister(Level, TargetCharacter.Stats.ModifyMoveSoundIntensity);
            modifyCarryWeight.TryRegister(Level, TargetCharacter.Stats.ModifyCarryWeight);
            modifyBaseSpeed.TryRegister(Level, TargetCharacter.Stats.ModifyBaseSpeed);
            modifyJumpSpeed.TryRegister(Level, TargetCharacter.Stats.ModifyJumpSpeed);
            modifyGravity.TryRegister(Level, TargetCharacter.Stats.ModifyGravity);
            // These and the NPC mods are guarded with ?., so a null field is skipped.
            modifyAttackSpeed?.TryRegister(Level, TargetCharacter.Stats.ModifyAttackSpeed);
            experienceMultiplier?.TryRegister(Level, TargetCharacter.Stats.ModifyExperienceGain);

            if (TargetCharacter is NonPlayerCharacter)
            {
                // If an NPC sub-controller access throws, the error is logged and the remaining
                // NPC registrations in this block are skipped.
                try
                {
                    modifyDisableAI?.TryRegister(Level, ((TargetCharacter as NonPlayerCharacter).aiController.disabledModifier));
                    npcViewDistanceMultiplier?.TryRegister(Level, ((TargetCharacter as NonPlayerCharacter).sensorsController.ViewDistanceMultiplier));
                    npcViewAngleMultiplier?.TryRegister(Level, ((TargetCharacter as NonPlayerCharacter).sensorsController.ViewAngleMultiplier));
                    yellingMultiplier?.TryRegister(Level, ((TargetCharacter as NonPlayerCharacter).YellingMultiplierModifier));

                }
                catch (Exception e)
                {
                    Debug.Log("Something went wrong whaaat " + e.Message);
                }

            }

        }

        public override float GetAIValue(float level, StatusEffectData.AIStatusEffectType type, IEffectable target = null)
        {
            return 0f;
        }

        public override void Update()
        {

        }

        /// <summary>
        /// Must see the same enable flags and stacks as CreateState so that each registration is
        /// undone.
        /// </summary>
        public override void Remove()
        {
            if (TargetCharacter == null) { return; }

            modifyCrouchSpeed.TryUnregister(TargetCharacter.Stats.ModifyCrouchSpeed);
            modifyWalkSpeed.TryUnregister(TargetCharacter.Stats.ModifyWalkSpeed);
            modifyRunSpeed.TryUnregister(TargetCharacter.Stats.ModifyRunSpeed);
            modifyMoveSoundIntensity.TryUnregister(TargetCharacter.Stats.ModifyMoveSoundIntensity);
            modifyCarryWeight.TryUnregister(TargetCharacter.Stats.ModifyCarryWeight);
            modifyBaseSpeed.TryUnregister(TargetCharacter.Stats.ModifyBaseSpeed);
            modifyJumpSpeed.TryUnregister(TargetCharacter.Stats.ModifyJumpSpeed);
            modifyGravity.TryUnregister(TargetCharacter.Stats.ModifyGravity);
            modifyAttackSpeed?.TryUnregister(TargetCharacter.Stats.ModifyAttackSpeed);
            experienceMultiplier?.TryUnregister(TargetCharacter.Stats.ModifyExperienceGain);


            // Same NPC-only mods as CreateState, but without the try/catch.
            if (TargetCharacter is NonPlayerCharacter)
            {
                modifyDisableAI?.TryUnregister(((TargetCharacter as NonPlayerCharacter).aiController.disabledModifier));
                npcViewDistanceMultiplier?.TryUnregister(((TargetCharacter as NonPlayerCharacter).sensorsController.ViewDistanceMultiplier));
                npcViewAngleMultiplier?.TryUnregister(((TargetCharacter as NonPlayerCharacter).sensorsController.ViewAngleMultiplier));
                yellingMultiplier?.TryUnregister(((TargetCharacter as NonPlayerCharacter).YellingMultiplierModifier));
            }
        }
    }
}
