/*
 * Turns a static container into a mannequin that wears the equipment stored in it. On Start it
 * builds its own equipped-slot set and race looks, then adds a CharacterAvatar that reads both
 * back through the ICharacterAvatarOwner members, and finally looks up the avatar's Animator for
 * posing. The item add, remove and take-all hooks keep the slots in step with the inventory, and
 * each one schedules a clothing refresh so the avatar redraws. An alternate interaction cycles the
 * pose, but only when a pose count and an Animator are both present.
 */
using Garrato.Avatar;
using Garrato.Item;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    public class ArmorMannequin : StaticContainer, ICharacterAvatarOwner
    {
        [Tooltip("The characterdata that is used for the visual")]
        public CharacterData characterData;
        [Tooltip("The gameobject that is only visible during editmode")]
        public GameObject editorVisual;
        [Tooltip("The ID of the float parameter in the animator controller that changes the pose")]
        public string poseParameterName;
        /// <summary>
        /// Number of poses the animator parameter accepts; zero or less turns off posing and the
        /// alternate interaction.
        /// </summary>
        public int poseCount;
        public int defaultPose;

        private CharacterAvatar avatar;
        private CharacterEquippedSlots slots;
        private CharacterLooks characterLooks;
        private Animator animator;

        private int pose;

        #region ICharacterAvatarOwner
        /// <summary>
        /// The mannequin has no blackboard, so the avatar receives null here.
        /// </summary>
        BlackboardWrapper ICharacterAvatarOwner.Blackboard => null;
        CharacterData ICharacterAvatarOwner.CharacterData => characterData;
        CharacterLooks ICharacterAvatarOwner.CharacterLooks => characterLooks;
        CharacterEquippedSlots ICharacterAvatarOwner.EquippedSlots => slots;
        #endregion

        public override bool QuickLootEnabled => false;

        protected override void Start()
        {
            base.Start();
            // Slots and looks must exist before the avatar is set up, because the avatar reads
            // them through this object as its owner.
            slots = new CharacterEquippedSlots();
            slots.BuildSlots();

            characterLooks = new CharacterLooks();
            characterLooks.Init(characterData.Race);
            characterLooks.CreateState();

            avatar = gameObject.AddComponent<CharacterAvatar>();
            avatar.SetAvatarOwner(this);
            avatar.SetSimpleAnimatorController(characterData.Race.animator.Get());
            avatar.SetSkinnedMeshLayer(GarratoGame.doorLayer);
            avatar.SetForm(characterData.Race.avatarForm.Get());
            avatar.Initiate();
            avatar.ScheduleRefreshClothing();
            avatar.ScheduleRefreshSkinnedMeshes();

            // The Animator is looked up only after Initiate; if none is found, pose handling stays
            // off in both the alternate interaction and SwitchPose.
            animator = avatar.GetComponentInChildren<Animator>();

            if (poseCount > 0 && animator != null)
            {
                pose = defaultPose;
                animator.SetFloat(poseParameterName, pose);
            }

            Destroy(editorVisual);
            SearchForOverlapMesh();
        }

        public override InteractionData GetAltInteractionData(CharacterBase interactor)
        {
            if (poseCount <= 0 || animator == null)
            {
                return new InteractionData();
            }
            var data = new InteractionData();
            data.enabled = true;
            data.value = "Change Pose";
            data.onInteract += (CharacterBase inter) => SwitchPose();
            return data;
        }

        private void SwitchPose()
        {
            // The pose walks through 0 to poseCount-1 and wraps: with poseCount 3, pose 2 becomes
            // 3 and resets to 0. The integer index is sent as the float parameter value.
            pose++;
            if(pose >= poseCount)
            {
                pose = 0;
            }
            if(animator != null)
            {
                animator.SetFloat(poseParameterName, pose);
            }
        }

        protected override void OnTakeAll(List<BaseItem> items)
        {
            // Take-all removes from the slots every worn item whose item data no longer has at
            // least one copy in the inventory, then refreshes clothing once.
            foreach (var baseItem in slots.GetAllItems())
            {
                if(!inventory.ContainsItemData(baseItem.itemData, 1))
                {
                    slots.RemoveBaseItem(baseItem);
                }
            }
            avatar.ScheduleRefreshClothing();
        }

        public override void OnItemAdd(BaseItem item, CharacterBase adder, bool isQuickslot)
        {
            base.OnItemAdd(item, adder, isQuickslot);
            if (item is EquipItem equipItem)
            {
                // A newly added equip item is placed into those of its slots that are still free
                // in this mannequin's slot set.
                slots.SetItem(equipItem.GetEmptySlotList(slots), equipItem);
                avatar.ScheduleRefreshClothing();
            }
        }

        public override void OnItemRemove(BaseItem item, CharacterBase remover, bool isQuickslot, bool checkIllegal)
        {
            base.OnItemRemove(item, remover, isQuickslot, checkIllegal);
            if (item is EquipItem equipItem)
            {
                slots.RemoveBaseItem(equipItem);
                avatar.ScheduleRefreshClothing();
            }
        }
    }
}
