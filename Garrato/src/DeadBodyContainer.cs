/*
 * Replaces a dead character with a container that carries the body's avatar, inventory and
 * equipment, and can later turn the body back into a living NPC. A body is made either from a live
 * character, whose avatar and inventory are taken over before its GameObject is destroyed, or from
 * character data, which builds a new avatar and generates items for a level. Saving prefers a
 * record reference, then the NPC state, then serialized character data. Loading follows the same
 * order, rebuilds the body through ConvertToDeadBody and then applies the saved inventory,
 * equipment and pose on top. Revive spawns an NPC from the stored data and replaces the body's
 * record.
 */
using Garrato.Avatar;
using Garrato.Item;
using Garrato.RecordSystem;
using Garrato.UI;
using Garrato.Utility;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato {
[RequireComponent(typeof(DynamicSaveComponent))]
public class DeadBodyContainer : Container, ICharacterAvatarOwner {
    public CharacterAvatar avatar;
    public CharacterInstanceData instanceData;
    public CharacterEquippedSlots equippedSlots;
    public CharacterData characterData;
    public NPCState characterState;
    public RecordID record;
    /// <summary>
    /// World time captured when the body is made from a live character; it is saved and restored
    /// unchanged.
    /// </summary>
    private long saveWorldTime = 0;
    /// <summary>
    /// Copied from the NPC; when it is false, the loot interaction is disabled.
    /// </summary>
    private bool isLootable = true;
    /// <summary>
    /// Either the dead character's blackboard or a new one; the avatar reads it through
    /// ICharacterAvatarOwner.
    /// </summary>
    private BlackboardWrapper blackboard;

    /// <summary>
    /// Invoked at the start of Revive, before the NPC exists.
    /// </summary>
    public Action OnRevive;

    /// <summary>
    /// As a result, the lock is never initialized from lockSettings for a body.
    /// </summary>
    public override void Init() {
        //intentionally do not do normal Item Container init
    }
    public override void CreateState() {
        //intentionally do not save state here.
    }

    /// <summary>
    /// Handles three identity cases. With a record, only the record ID and the equipped-slot state
    /// are kept, and the character comes back from the record table. Without one, the NPC state is
    /// stored, and only if that is null is the character data serialized. The pose is stored as a
    /// string when the avatar produces one.
    /// </summary>
    public override ComponentState SaveState(SaveReason reason) {
        DeadBodyContainerState state = new DeadBodyContainerState();
        if (inventory != null) {
            state.inventory = inventory.SaveState();
        }
        if (!record.IsNull()) {
            Record r = WorldManager.instance.worldData.masterRecordTable.GetRecord(record.id, record.table, record.subtable);
            CharacterRecord cr = (CharacterRecord)r;
            state.record = record;
            if (inventory != null) {
                state.equippedSlotsState = equippedSlots.SaveEquipState(inventory);
            }
        } else {
            state.characterState = characterState;
            if (state.characterState == null) {
                state.characterData = characterData.Save();
            }
        }
        if (avatar?.SavePose() != null) {
            state.savedPose = avatar.SavePose().SaveToString();
        } else {
            state.savedPose = null;
        }
        state.instanceData = instanceData;
        state.saveWorldTime = saveWorldTime;
        return state;
    }

    /// <summary>
    /// Character data is resolved in the same priority as in SaveState; a missing record, or no
    /// data at all, logs an error and stops before any avatar is built. ConvertToDeadBody then
    /// creates a new avatar and a generated inventory, which the saved inventory and equipped slots
    /// replace when present, so saved contents take precedence over generated ones.
    /// </summary>
    public override void LoadState(ComponentState saveData, SaveReason reason) {
        DeadBodyContainerState state = (DeadBodyContainerState)saveData;
        instanceData = state.instanceData;
        saveWorldTime = state.saveWorldTime;
        if (!state.record.IsNull()) {
            record = state.record;
            Record r = WorldManager.instance.worldData.masterRecordTable.GetRecord(record.id, record.table, record.subtable);
            CharacterRecord cr = r as CharacterRecord;
            if (cr == null) {
                Debug.LogError("Could not load record for dead body container");
                return;
            }
            characterData = cr.InstancedCharacterData;
            characterState = cr.CachedCharacterState as NPCState;
        } else if (state.characterState != null) {
            characterData = (CharacterData)ParameterizedObject.CreateInstanceFromState(state.characterState.characterDataParameter, null);
            characterState = state.characterState;
        } else if (state.characterData != null) {
            characterData = (CharacterData)ParameterizedObject.CreateInstanceFromState(state.characterData, null);
        } else {
            Debug.LogError("Could not load character state for dead body container: No Character State or CharacterData");
            return;
        }
        // Looks are initialised for the race and loaded before ConvertToDeadBody builds the avatar
        // from them.
        instanceData.looks.Init(characterData.Race);
        instanceData.looks.LoadState();
        // The level comes from the NPC state when there is one, otherwise from the saved
        // characterLevel.
        ConvertToDeadBody(characterData, instanceData, characterState?.level ?? state.characterLevel);

        if (state.inventory != null) {
            builtInventory = true;
            inventory = new Inventory();
            inventory.SetAvatarOwner(this);
            inventory.LoadState(state.inventory);
        }
        if (state.equippedSlotsState != null) {
            equippedSlots.LoadEquipState(inventory, state.equippedSlotsState);
        }
        avatar.combineSingleFrame = true;
        avatar.SetAvatarOwner(this);
        avatar.ScheduleRefreshClothing();

        // A race death animation is sampled at its final frame to pose the body. Only races
        // without one use the saved pose, and the ragdoll is disabled before that pose is applied.
        if (characterData.Race.deathAnimation.Get() != null) {
            AnimationClip clip = characterData.Race.deathAnimation.Get();
            clip.SampleAnimation(avatar.characterAnimator?.animator.gameObject ?? avatar.animator.gameObject, clip.length);
        } else {
            if (state.savedPose != null) {
                avatar.DisableRagdoll();
                AvatarPose pose = new AvatarPose();
                pose.LoadFromString(state.savedPose);
                avatar.ApplyPose(pose);
            }
        }
    }

    #region CharacterInterface

    public CharacterData GetSavedCharacterData() {
        return characterData;
    }

    /// <summary>
    /// The old record is removed before the new NPCRecord is added under the same ID, or under a
    /// new GUID when forceNewRecord is set. The stored state is reused with full health, mana and
    /// stamina and no status effects, unless forceNewState asks for a new state. When
    /// customCharacterData is set, a copy of it is used instead of the body's own data. By default
    /// the body object is destroyed.
    /// </summary>
    public NonPlayerCharacter Revive(bool destroy = true, bool forceNewRecord = false, bool forceNewState = false, CharacterBase.SpawnCharacterSettings settings = null, CharacterData customCharacterData = null) {
        OnRevive?.Invoke();
        CharacterData characterData = Instantiate(customCharacterData ? customCharacterData : this.characterData);
        NonPlayerCharacter npc = NonPlayerCharacter.SpawnCharacter(transform.position, characterData, instanceData, null, settings);
        if (characterState != null) {
            characterState.appliedEffects = new List<StatusEffectState>();
        }
        if (characterState != null && !forceNewState) {
            characterState.healthState.FillValue();
            characterState.manaState.FillValue();
            characterState.staminaState.FillValue();
            npc.LoadState(characterState, SaveReason.Loading);
        } else {
            npc.CreateState();
        }
        if (!string.IsNullOrEmpty(record.id)) {
            Record r = WorldManager.instance.worldData.masterRecordTable.GetRecord(record.id, record.table, record.subtable);
            if (r != null) {
                WorldManager.instance.worldData.masterRecordTable.RemoveRecord(r);
            }
        }
        NPCRecord recordAfter = new NPCRecord(npc);
        npc.Record = recordAfter;
        string id = forceNewRecord ? Guid.NewGuid().ToString() : record.id;
        WorldManager.instance.worldData.masterRecordTable.AddRecord(id, recordAfter, "instances", "characters");
        if (destroy) {
            Destroy(gameObject);
        }
        return npc;
    }
    #endregion


    /// <summary>
    /// Placed at the animator's transform rather than at the character root, so the body appears
    /// where the visible model is. Init runs before the conversion, and the renderer search runs
    /// after it, once the avatar is a child of the body.
    /// </summary>
    public static DeadBodyContainer CreateDeadBody(CharacterBase character) {
        GameObject gameObject = new GameObject();
        gameObject.transform.parent = character.gameObject.transform.parent;
        gameObject.transform.position = character.avatar.characterAnimator.transform.position;
        gameObject.transform.rotation = character.avatar.characterAnimator.transform.rotation;

        WorldManager.instance.currentMap.MoveGameObjectToCell(gameObject);

        DeadBodyContainer body = gameObject.AddComponent<DeadBodyContainer>();
        body.Init();
        body.ConvertToDeadBody(character);
        body.SearchForOverlapMesh();

        return body;
    }
    /// <summary>
    /// Used when there is no live character: the body is parented to the given transform, the looks
    /// get a new state, and the object is moved to its map cell after conversion.
    /// </summary>
    public static DeadBodyContainer CreateDeadBody(CharacterData characterData, CharacterInstanceData instanceData, int level, Transform transform) {
        GameObject gameObject = new GameObject();
        gameObject.transform.parent = transform;
        gameObject.transform.position = transform.position;
        gameObject.transform.rotation = transform.rotation;
        instanceData.looks.Init(characterData.Race);
        instanceData.looks.CreateState();
        DeadBodyContainer body = gameObject.AddComponent<DeadBodyContainer>();
        body.Init();
        body.ConvertToDeadBody(characterData, instanceData, level);
        WorldManager.instance.currentMap.MoveGameObjectToCell(gameObject);
        return body;
    }

    public override InteractionBaseData GetBaseInteractionData(CharacterBase interactor) {
        InteractionBaseData data = base.GetBaseInteractionData(interactor);
        data.outlineRenderer = null;
        //intentionally no outline, it creates seam issues and no other items have them.
        return data;
    }

    public override InteractionData GetAltInteractionData(CharacterBase interactor) {
        InteractionData data = base.GetAltInteractionData(interactor);
        data.enabled = isLootable;
        return data;
    }

    /// <summary>
    /// Builds a new child avatar with its character animator disabled, eyes closed and skinned
    /// meshes on the NPC layer, then generates the inventory for the given level and auto-equips
    /// from it. Enabling the ragdoll is deferred to the next frame through CoroutineManager.
    /// openName and containerName are overwritten here.
    /// </summary>
    public void ConvertToDeadBody(CharacterData characterDataInst, CharacterInstanceData instanceData, int level) {
        this.characterData = characterDataInst;
        this.instanceData = instanceData;
        GameObject avatarObj = new GameObject();
        avatarObj.transform.parent = transform;
        avatarObj.transform.localPosition = Vector3.zero;
        avatarObj.transform.localRotation = Quaternion.identity;
        avatarObj.name = "Avatar";
        avatar = avatarObj.AddComponent<CharacterAvatar>();
        avatar.bodySkin = characterDataInst.Race.bodySkin.Get();
        avatar.SetAvatarOwner(this);
        avatar.enableCharacterAnimator = false;
        avatar.combineSingleFrame = true;
        avatar.SetSkinnedMeshLayer(GarratoGame.npcLayer);
        avatar.SetForm(characterDataInst.Race.avatarForm.Get());
        avatar.Initiate();
        avatar.ScheduleRefreshClothing();
        avatar.ScheduleRefreshSkinnedMeshes();
        avatar.SetEyesOpen(false);
        inventory = new Inventory();
        inventory.AddItems(characterDataInst.GenerateItemList(level, null, true), false);

        equippedSlots = new CharacterEquippedSlots();
        equippedSlots.BuildSlots();
        equippedSlots.AutoEquipInventory(inventory.Items);

        blackboard = new BlackboardWrapper();

        builtInventory = true;
        openName = "Open";
        containerName = characterData.CharName;

        CoroutineManager.RegisterUpdateNextFrame(() => {
            avatar.EnableRagdoll();
        });
    }

    /// <summary>
    /// The avatar is re-parented before the character's GameObject is destroyed; otherwise Destroy
    /// would remove the avatar along with it as a child. The character's own inventory object is
    /// taken over rather than rebuilt, and the NPC state is captured while the character still
    /// exists.
    /// </summary>
    public void ConvertToDeadBody(CharacterBase character) {
        this.characterData = Instantiate(character.characterData);
        if (character as NonPlayerCharacter != null) {
            characterState = character.SaveState(SaveReason.Loading) as NPCState;
            isLootable = (character as NonPlayerCharacter).isLootable;
        }
        if (character.Record != null) {
            record = character.Record.id;
        }
        saveWorldTime = (long)(float)TimeManager.Instance.currentDate;
        blackboard = character.blackboard;
        equippedSlots = character.equippedItems.Copy(false);

        instanceData = character.characterInstanceData;

        character.avatar.transform.parent = transform;
        character.avatar.transform.localPosition = Vector3.zero;
        character.avatar.transform.localRotation = Quaternion.Euler(Vector3.zero);
        character.avatar.combineSingleFrame = true;

        openName = "Loot ";
        containerName = character.characterData.CharName;
        inventory = character.Inventory;
        character.OnTurnIntoDeadBody();
        SetAvatar(character.avatar);
        builtInventory = true;
        Destroy(character.gameObject);
    }


    /// <summary>
    /// Moves the skinned meshes to the door layer, the same layer Container puts its renderer on.
    /// </summary>
    public void SetAvatar(CharacterAvatar avatar) {
        avatar.SetAvatarOwner(this);
        avatar.SetSkinnedMeshLayer(GarratoGame.doorLayer);
        this.avatar = avatar;
    }
    /// <summary>
    /// Unequips every equipped item whose item data is no longer in the inventory, then refreshes
    /// clothing so the avatar matches. The taken items themselves are not passed through
    /// OnItemRemove here.
    /// </summary>
    protected override void OnTakeAll(List<BaseItem> items) {
        foreach (EquipItem equip in equippedSlots.GetAllItems()) {
            if (!inventory.ContainsItemData(equip.itemData, 1, false)) {
                equip.UnEquip(true);
                equippedSlots.RemoveBaseItem(equip);
            }
        }
        avatar.ScheduleRefreshClothing();
    }

    #region DeadBody specific actions

    /// <summary>
    /// The race's container sounds play in addition to the base open and close sounds.
    /// </summary>
    protected override void OnInventoryClose() {
        SoundManager.PlayAudioAtPoint(characterData.Race.containerSounds.Get(), transform.position, MixerGroup.ui);
        base.OnInventoryClose();
    }
    protected override void OnInventoryOpen() {
        SoundManager.PlayAudioAtPoint(characterData.Race.containerSounds.Get(), transform.position, MixerGroup.ui);
        base.OnInventoryOpen();
    }
    /// <summary>
    /// Base bookkeeping and theft checks run first; an equipped item that leaves is then unequipped
    /// and removed from the slots. Clothing is refreshed for any equip item, equipped or not, while
    /// other items return early.
    /// </summary>
    public override void OnItemRemove(BaseItem item, CharacterBase remover, bool isQuickslot, bool checkIllegal) {
        base.OnItemRemove(item, remover, isQuickslot, checkIllegal);
        EquipItem equip = item as EquipItem;
        if (equip == null) return;
        if (equip.equipped) {
            equip.UnEquip(true);
            equippedSlots.RemoveBaseItem(equip);
        }
        avatar.ScheduleRefreshClothing();
    }

    #endregion

    #region CharacterAvatarOwner Interface

    /// <summary>
    /// Let the avatar read the body's blackboard, data, looks and equipment as it would for a
    /// living character.
    /// </summary>
    BlackboardWrapper ICharacterAvatarOwner.Blackboard => blackboard;
    CharacterData ICharacterAvatarOwner.CharacterData => characterData;
    CharacterLooks ICharacterAvatarOwner.CharacterLooks => instanceData.looks;
    CharacterEquippedSlots ICharacterAvatarOwner.EquippedSlots => equippedSlots;

    /// <summary>
    /// Extends ContainerSave, so the locked flag and inventory are saved too; SaveState fills only
    /// one of record, characterState or characterData as the source of the character's identity.
    /// </summary>
    [Serializable]
    public class DeadBodyContainerState : ContainerSave {
        public NPCState characterState;
        public ParameterizedObjectState characterData;
        public int characterLevel;
        public RecordID record;
        public List<CharacterEquippedSlots.EquippedItemState> equippedSlotsState;
        public string savedPose;
        public CharacterInstanceData instanceData;
        public long saveWorldTime;
    }

    #endregion

}
}
