/*
 * Asset data for an item held in the hand: its hand mesh, animation speed multipliers,
 * critical-hit particles, sheath hook, and sheath, unsheath and sheathed-shuffle sounds. It names
 * HandItem as its runtime type and returns false from ShowUsableSlots.
 */
using UnityEngine;

namespace Garrato.Item
{
    [System.Serializable]
    [CreateAssetMenu(menuName = "Garrato/Item/Hand Item")]
    public class HandItemData : EquipItemData
    {
        public Parameter<GameObject> handMesh = new Parameter<GameObject>();

        /// <summary>
        /// Both animation speed multipliers start at 1 on new assets.
        /// </summary>
        public Parameter<float> animationSpeedMultiplier = new Parameter<float>(1f);

        public Parameter<float> animationAimSpeedMultiplier = new Parameter<float>(1f);


        public Parameter<GameObject> critialHitParticles = new Parameter<GameObject>();

        public Parameter<ItemHook> sheathHook = new Parameter<ItemHook>();

        public Parameter<System.Collections.Generic.List<RaltadexAudioClip>> sheathSounds = new Parameter<System.Collections.Generic.List<RaltadexAudioClip>>();

        public Parameter<System.Collections.Generic.List<RaltadexAudioClip>> unsheathSounds = new Parameter<System.Collections.Generic.List<RaltadexAudioClip>>();

        public Parameter<RaltadexAudioClipList> sheathedShuffleSounds = new Parameter<RaltadexAudioClipList>();

        public override System.Type GetItemType()
        {
            return typeof(HandItem);
        }

        /// <summary>
        /// Turns off the usable-slot list that EquipItemData shows by default.
        /// </summary>
        protected override bool ShowUsableSlots()
        {
            return false;
        }
    }
}
