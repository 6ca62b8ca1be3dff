/*
 * Makes an NPC drink its best drinking potion. Init picks the potion, and Update plays an optional
 * animation, drinks after drinkDelay and completes after completedDelay more. When a custom clip
 * exists, the animation's callback attaches the potion mesh to a hand and starts the timers, so
 * the drink delay counts from that callback and not from Init.
 */
using System;
using Garrato.Item;
using UnityEngine;
using Garrato.Avatar;
namespace Garrato
{
    [CreateAssetMenu(menuName = "Garrato/AI/Attacks/Drink Potion Attack")]
    public class DrinkPotionAttack : CharacterAttack
    {
        public float drinkDelay;
        public float completedDelay;
        public float customAnimationFade = 0.1f;
        public AnimationClipSelection customAnimation;
        public bool spawnVisualInLeftHand;
        public float costMultiplier = 1;

        /// <summary>
        /// Chosen once in Init; a null value ends the attack on the next Update.
        /// </summary>
        private ThrowingPotion potionItem;
        private bool hasStartedAnimation;
        private float startedTime;
        private bool animationReady;
        private bool hasDrunken;
        /// <summary>
        /// Mesh shown in the hand during the animation and removed just before drinking.
        /// </summary>
        private CharacterBase.AttachedCharacterMesh attachedMesh;

        public override void Init(NonPlayerCharacter owner, Action OnAttackComplete)
        {
            base.Init(owner, OnAttackComplete);
            owner.DisableHeadLookat();
            potionItem = GetBestPotion(owner);
        }

        private void DrinkPotion()
        {
            if (potionItem != null)
                potionItem.DrinkPotion();
        }

        private void CreateHandMesh()
        {
            attachedMesh = potionItem.CreateAttachedMesh(true);
            if (attachedMesh != null)
            {
                string bone = spawnVisualInLeftHand ? "lefthand" : "righthand";
                owner.AddAvatarObject(attachedMesh, bone);
            }
        }

        public override void Update()
        {
            if (potionItem == null)
            {
                OnAttackComplete();
                return;
            }
            if (!hasStartedAnimation)
            {
                if (customAnimation.GetClip(owner.avatar) != null)
                {
                    // Until this callback runs, animationReady stays false and the timing block
                    // below is skipped.
                    owner.animator.PlayOverridingAnimation(customAnimation, customAnimationFade, true, () =>
                    {
                        CreateHandMesh();
                        animationReady = true;
                        startedTime = Time.time;
                    }, null, null);
                }
                else
                {
                    // Without a clip there is no hand mesh, and timing starts immediately.
                    startedTime = Time.time;
                    animationReady = true;
                }
                hasStartedAnimation = true;
            }
            if (hasStartedAnimation && animationReady)
            {
                // This is checked before the drink branch, so drinking and completing never happen
                // in the same frame; e.g. drinkDelay 0.5 and completedDelay 1 drink after 0.5 s
                // and complete after 1.5 s.
                if (hasDrunken && Time.time > startedTime + drinkDelay + completedDelay)
                {
                    OnAttackComplete();
                    return;
                }
                else if (!hasDrunken && Time.time > startedTime + drinkDelay)
                {
                    if (attachedMesh != null)
                        owner.RemoveAvatarObject(attachedMesh, true);
                    hasDrunken = true;
                    DrinkPotion();
                }
            }
        }

        private ThrowingPotion GetBestPotion(NonPlayerCharacter npc)
        {
            return npc.GetBestItem<ThrowingPotion>(false, (p) =>
            {
                return p.itemData.isDrinkingPotion.Get();
            });
        }

        public override float GetCost(NonPlayerCharacter npc, CharacterBase target)
        {
            // Return cost independent of the target
            var potion = GetBestPotion(npc);
            if (potion != null)
            {
                // A higher-valued potion yields a smaller cost; e.g. costMultiplier 1 and an AI
                // value of 4 give 0.25.
                return costMultiplier / potion.GetAIValue(false);
            }
            // -1 when the NPC has no drinking potion.
            return -1;
        }
    }
}
