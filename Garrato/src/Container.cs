/*
 * Turns a scene object into a lootable container that can be locked and owned. Its inventory is
 * generated lazily from item list assets the first time quick loot, the name, an interaction or an
 * add needs it. Opening goes through OnInteract: a locked container tries a key and then
 * lockpicking, while an unlocked one opens a two-sided inventory UI whose callbacks move items
 * between the player and the container. OnItemRemove and OnItemAdd keep lists of the player's net
 * changes for each opening, and OnInventoryClose turns these into theft reports and item events.
 * The inventory is saved only once it has been modified; otherwise it is generated again on the
 * next build after loading.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Garrato;
using Garrato.Item;
using Garrato.RecordSystem;
using Garrato.UI;
using Garrato.Avatar;
using Garrato.Utility;
using UnityEngine.SceneManagement;

namespace Garrato {
[SelectionBase]
public abstract class Container : MonoBehaviour, IInteractable, IComponentSaver, INamedObject, IOwnable, IQuickLootable {
    /// <summary>
    /// Its locked flag drives the name suffix, the alternate interaction text, quick loot
    /// availability and the saved state.
    /// </summary>
    public Lock containerLock = new Lock();
    public string containerName = "Container";
    public string openName = "Open";
    /// <summary>
    /// TryBuildInventory expands each entry count times; entries whose list is null contribute
    /// nothing.
    /// </summary>
    public List<CountedItemListAsset> itemLists;
    public List<CountedItemData> additionalItems;

    /// <summary>
    /// Evaluated at the container's position on the current map to pick the level for generated
    /// items.
    /// </summary>
    public LevelValue level;
    public OwnedObject owner;
    public List<RaltadexAudioClip> openSounds;
    public List<RaltadexAudioClip> closeSounds;

    public LockSettings lockSettings;
    /// <summary>
    /// Added to the position when steal messages are sent, so AI sight checks use this point; the
    /// selected gizmo sphere shows where it is.
    /// </summary>
    public Vector3 sightOffset = Vector3.zero;

    /// <summary>
    /// Set once TryBuildInventory has run or a saved inventory was loaded; while it is true the
    /// item lists are not expanded again.
    /// </summary>
    protected bool builtInventory = false;
    /// <summary>
    /// Set by every add or remove path; SaveState writes the inventory only when this is true.
    /// </summary>
    protected bool modifiedInventory = false;
    [NonSerialized]
    public Inventory inventory;

    private Renderer meshRenderer;
    /// <summary>
    /// Net changes made by the player during the current opening. An item moved in and then back
    /// out is dropped from playerAddedItems instead of being added here, and the reverse holds for
    /// playerRemovedItems. Both lists are reset in OnInteract when the UI opens.
    /// </summary>
    private List<BaseItem> playerRemovedItems = new List<BaseItem>();
    private List<BaseItem> playerAddedItems = new List<BaseItem>();

    #region Init

    OwnedObject IOwnable.OwnedObject => owner;
    /// <summary>
    /// Both this object and the renderer found by SearchForOverlapMesh end up on the door layer.
    /// </summary>
    protected virtual void Start() {
        SearchForOverlapMesh();
        gameObject.layer = GarratoGame.doorLayer;
    }

    /// <summary>
    /// A container whose inventory was never built has nothing to release.
    /// </summary>
    public void OnDestroy() {
        if (inventory != null) {
            inventory.OnDestroy();
        }
    }

    private void OnDrawGizmos() {
        if (containerLock.locked) {
            DevNote.DrawSlowGizmo(transform.position, "(Locked)", Color.green, 40, 300, -1);
        }
    }

    private void OnDrawGizmosSelected() {
        Gizmos.color = Color.blue;
        Gizmos.DrawSphere(transform.position + sightOffset, 0.05f);
    }

    #endregion

    #region Actions
    #region Quick Loot
    /// <summary>
    /// Quick loot is offered only while the container is unlocked.
    /// </summary>
    public virtual bool QuickLootEnabled {
        get {
            return !containerLock.locked;
        }
    }
    bool IQuickLootable.QuickLootIlligal => IsIllegal(PlayerCharacter.instance);
    bool IQuickLootable.QuickLootPrimary => true;
    string IQuickLootable.QuickLootInteractionText => "Take Item";

    /// <summary>
    /// Builds the inventory lazily so the quick loot panel shows generated contents the first time
    /// it is viewed.
    /// </summary>
    Inventory IQuickLootable.QuickLootInventory {
        get {
            if (!builtInventory) {
                TryBuildInventory();
            }
            return inventory;
        }
    }
    public virtual Func<ItemStack, bool> HideQuickLootItem {
        get {
            return (i) => false;
        }
    }
    public virtual Action<ItemStack> OnItemSelectAction {
        get {
            return OnQuickSlotSelect;
        }
    }

    /// <summary>
    /// Takes the whole stack. checkIllegal is true here, so each item is flagged and reported as
    /// stolen immediately rather than at close, and isQuickslot selects the notifyColorLast event
    /// type.
    /// </summary>
    private void OnQuickSlotSelect(ItemStack stack) {
        int count = stack.Count;
        BaseItem item = stack.Item;
        List<BaseItem> removedItems = inventory.RemoveItem(item, count, false, true);
        foreach (var i in removedItems) {
            OnItemRemove(i, PlayerCharacter.instance, true, true);
            PlayerCharacter.instance.Inventory.AddItem(i);
        }
        SoundManager.PlayAudio(item.itemData.pickupSounds.Get(), MixerGroup.ui);
    }
    #endregion
    #endregion
    #region MiscInfo
    /// <summary>
    /// Builds "name (detail, detail)" from up to three details in a fixed order: lock suffix,
    /// "Owned", "Empty". For example, an unlocked, owned, empty container named "Chest" gives
    /// "Chest (Owned, Empty)"; with no details the bare name is returned. The inventory is built
    /// first so the empty check reflects the generated contents.
    /// </summary>
    public string GetName() {
        string value = containerName;
        TryBuildInventory();
        List<string> details = new List<string>();
        if (containerLock.locked) {
            details.Add(containerLock.GetSuffix(PlayerCharacter.instance));
        }
        if (IsIllegal(PlayerCharacter.instance)) {
            details.Add("Owned");
        }
        if (inventory != null) {
            if (inventory.VisibleItemCount == 0) {
                details.Add("Empty");
            }
        }
        for (int i = 0; i < details.Count; i++) {
            if (i == 0) {
                value += " (";
            }

            value += details[i];

            if (i == details.Count - 1) {
                value += ")";
            } else {
                value += ", ";
            }
        }

        return value;
    }
    #endregion

    #region Saveable

    /// <summary>
    /// Passes lock settings, level, transform and owner to the lock; subclasses can override this
    /// to skip it.
    /// </summary>
    public virtual void Init() {
        containerLock.Initialize(lockSettings, level, transform, owner);
    }

    public virtual void CreateState() {

    }

    /// <summary>
    /// When the inventory was never modified, only the lock flag is saved, so after loading the
    /// contents are generated from the item lists on the next build.
    /// </summary>
    public virtual ComponentState SaveState(SaveReason reason) {
        ContainerSave state;
        state = new ContainerSave();
        state.locked = containerLock.locked;
        if (modifiedInventory) {
            state.inventory = inventory.SaveState();
        }
        return state;
    }

    /// <summary>
    /// A null state leaves the container unchanged. A saved inventory replaces generation by
    /// marking the container both built and modified, so the inventory keeps being saved
    /// afterwards.
    /// </summary>
    public virtual void LoadState(ComponentState saveData, SaveReason reason) {
        ContainerSave state = (ContainerSave)saveData;
        if (state == null) return;

        if (state.inventory != null) {
            inventory = new Inventory();
            inventory.LoadState(state.inventory);
            modifiedInventory = true;
            builtInventory = true;
        }
        containerLock.locked = state.locked;
    }

    public float GetAsyncCost(SceneSaver.StackMode stackMode) {
        return 0.05f;
    }

    [Serializable]
    public class ContainerSave : ComponentState {
        public bool locked;
        public Inventory.InventoryState inventory;
    }

    #endregion

    /// <summary>
    /// Prefers a renderer on this object and falls back to the first one found in the children. If
    /// there is none, a warning is logged and meshRenderer is not set, so the interaction outline
    /// has no renderer.
    /// </summary>
    public void SearchForOverlapMesh() {
        Renderer meshRenderer = GetComponent<Renderer>();
        if (meshRenderer != null) {
            this.meshRenderer = meshRenderer;
        } else {
            meshRenderer = GetComponentInChildren<Renderer>();
            if (meshRenderer == null) {
                Debug.LogWarning("Container cannot find mesh renderer " + gameObject);
                return;
            }
            this.meshRenderer = meshRenderer;
        }

        this.meshRenderer.gameObject.layer = GarratoGame.doorLayer;
    }

    #region Inventory

    /// <summary>
    /// Returns at once after the first build. Each list asset is queried count times with a
    /// requester that carries the level at this position; an entry with count 3 gives three
    /// separate draws. additionalItems are appended once after the drawn items, and itemLists and
    /// additionalItems must be non-null. Each counted entry is expanded into individual item
    /// instances before it is added.
    /// </summary>
    public void TryBuildInventory() {
        if (builtInventory) {
            return;
        }
        List<CountedItemData> generatedCountedItems = new List<CountedItemData>();
        ItemListRequester requester = new ItemListRequester(level.GetValue(transform.position, WorldManager.instance.currentMap));
        foreach (CountedItemListAsset countedAsset in itemLists) {
            for (int i = 0; i < countedAsset.count; i++) {
                if (countedAsset.list == null) {
                    continue;
                }
                generatedCountedItems.AddRange(countedAsset.list.GetCountedItems(requester).list);
            }
        }
        generatedCountedItems.AddRange(additionalItems);

        builtInventory = true;
        inventory = new Inventory();
        foreach (CountedItemData item in generatedCountedItems) {
            foreach (var instance in item.CreateItemInstances()) {
                inventory.AddItem(instance);
            }
        }
    }

    #endregion

    #region Interactable

    GameObject IInteractable.GameObject => gameObject;

    /// <summary>
    /// The outline turns red when the interactor would be taking owned property, and the name
    /// carries the GetName details.
    /// </summary>
    public virtual InteractionBaseData GetBaseInteractionData(CharacterBase interactor) {
        InteractionBaseData baseData;
        baseData = new InteractionBaseData();
        baseData.enabled = true;
        baseData.outlineColor = InteractionOutlineColor.white;
        baseData.outlineRenderer = meshRenderer;
        if (IsIllegal(interactor)) {
            baseData.outlineColor = InteractionOutlineColor.red;
        }
        baseData.name = GetName();
        return baseData;
    }

    /// <summary>
    /// The primary interaction is left at a default InteractionData; opening is bound to the
    /// alternate interaction.
    /// </summary>
    public virtual InteractionData GetInteractionData(CharacterBase interactor) {
        return new InteractionData();
    }

    /// <summary>
    /// Shows the lock's interaction text while locked and openName otherwise; illegal marks
    /// interactions with owned containers.
    /// </summary>
    public virtual InteractionData GetAltInteractionData(CharacterBase interactor) {
        InteractionData data;
        data = new InteractionData();
        data.enabled = true;
        data.onInteract += OnInteract;
        data.illegal = IsIllegal(interactor);
        if (containerLock.locked) {
            data.value = containerLock.GetInteractionText(interactor);
        } else {
            data.value = openName;
        }

        return data;
    }
    #endregion

    /// <summary>
    /// Unowned containers are never illegal; otherwise the owner decides for each interactor.
    /// </summary>
    protected virtual bool IsIllegal(CharacterBase interactor) {
        if (owner == null) {
            return false;
        }
        return owner.IsIlligal(interactor);
    }

    private void OnInteract(CharacterBase interactor) {
        if (!builtInventory) {
            TryBuildInventory();
        }
        // A locked container never opens in the same call. If a held key unlocks it, a
        // LockpickAIMessage is sent to AI from the player's position; without a successful key
        // unlock, lockpicking is attempted if the lock allows it. The player must interact again
        // to open the container.
        if (containerLock.locked) {
            if (containerLock.HasKey(interactor) != null && containerLock.TryUnlock(interactor, containerName)) {
                LockpickAIMessage message = new LockpickAIMessage();
                message.ownable = this;
                WorldSingleton<CharacterManager>.Instance.SendVisualAIMessage(PlayerCharacter.instance, transform.position, message);
            } else if (containerLock.CanLockpick()) {
                containerLock.TryLockpick(interactor, containerName);
            }
            return;
        }
        // Only the player gets the UI. The change lists are reset so the theft checks at close
        // cover only this opening.
        if (interactor as PlayerCharacter != null) {
            OnInventoryOpen();
            playerRemovedItems = new List<BaseItem>();
            playerAddedItems = new List<BaseItem>();
            DuelInventoryUI.DuelInventoryUIActions actions = new DuelInventoryUI.DuelInventoryUIActions();
            actions.onPlayerSelect = OnPlayerInventoryPress;
            actions.onExternalSelect = OnContainerInventoryPress;
            actions.onTakeAll = OnTakeAll;
            actions.onClose = OnInventoryClose;
            ((PlayerCharacter)interactor).OpenDuelInventory(inventory, containerName, actions, true);
        }
    }

    protected virtual void OnInventoryOpen() {
        SoundManager.PlayAudioAtPoint(openSounds, transform.position, MixerGroup.ui);
    }
    /// <summary>
    /// Added items are reported first, then removed ones. Legality is evaluated at close time, so
    /// items taken through the inventory UI, which passes checkIllegal false, are marked stolen and
    /// reported here, each with its own StealAIMessage.
    /// </summary>
    protected virtual void OnInventoryClose() {
        for (int i = 0; i < playerAddedItems.Count; i++) {
            PlayerCharacter.instance.TriggerOnContainerItem(playerAddedItems[i], true, this, CharacterBase.ItemTakeEventType.onCloseInventory);
        }
        for (int i = 0; i < playerRemovedItems.Count; i++) {
            bool isIllegal = IsIllegal(PlayerCharacter.instance);
            if (isIllegal) {
                playerRemovedItems[i].isStolen = true;
                StealAIMessage message = new StealAIMessage();
                message.container = this;
                message.stolenItem = playerRemovedItems[i];
                WorldSingleton<CharacterManager>.Instance.SendVisualAIMessage(PlayerCharacter.instance, transform.position + sightOffset, message);
            }
            PlayerCharacter.instance.TriggerOnContainerItem(playerRemovedItems[i], false, this, CharacterBase.ItemTakeEventType.onCloseInventory, isIllegal);
        }
        SoundManager.PlayAudioAtPoint(closeSounds, transform.position, MixerGroup.ui);
    }

    /// <summary>
    /// An empty take-all does nothing. Otherwise each item's theft check is handled later in
    /// OnInventoryClose.
    /// </summary>
    protected virtual void OnTakeAll(List<BaseItem> items) {
        if (items.Count == 0) return;
        foreach (BaseItem item in items) {
            OnItemRemove(item, PlayerCharacter.instance, false, false);
        }
    }

    /// <summary>
    /// Moves the chosen count from the container into the player's inventory. Theft is not checked
    /// here; it is deferred to OnInventoryClose through playerRemovedItems. onComplete runs only
    /// after a count has been chosen and the transfer is done.
    /// </summary>
    public void OnContainerInventoryPress(InventorySlotUI slotUI, int mouse, bool selected, bool shift, Action onComplete) {
        ItemStack stack = slotUI.stack;
        BaseItem item = slotUI.item;
        InventoryUI.TryAskTransferCount(stack.Count, (int count) => {
            List<BaseItem> removedItems = inventory.RemoveItem(item, count, false, true);
            foreach (var i in removedItems) {
                OnItemRemove(i, PlayerCharacter.instance, false, false);
                PlayerCharacter.instance.Inventory.AddItem(i);
            }
            SoundManager.PlayAudio(item.itemData.pickupSounds.Get(), MixerGroup.ui);
            onComplete();
        });
    }

    /// <summary>
    /// Mirror of the container press: moves the chosen count from the player into the container and
    /// records each item through OnItemAdd.
    /// </summary>
    public void OnPlayerInventoryPress(InventorySlotUI slotUI, int mouse, bool selected, bool shift, Action onComplete) {
        ItemStack stack = slotUI.stack;
        BaseItem item = slotUI.item;
        InventoryUI.TryAskTransferCount(stack.Count, (int count) => {
            List<BaseItem> removedItems = PlayerCharacter.instance.Inventory.RemoveItem(item, count, false, true);
            foreach (var i in removedItems) {
                inventory.AddItem(i);
                OnItemAdd(i, PlayerCharacter.instance, false);
            }
            SoundManager.PlayAudio(item.itemData.pickupSounds.Get(), MixerGroup.ui);
            onComplete();
        });
    }

    /// <summary>
    /// Add an item to the inventory.
    /// This should generally always be called when adding an item, so that the inventory marks itself modified.
    /// </summary>
    public void AddItem(ItemData itemData, int count = 1) {
        modifiedInventory = true;
        TryBuildInventory();
        inventory.AddItemData(itemData, count);
    }
    public void AddItem(BaseItem item) {
        modifiedInventory = true;
        TryBuildInventory();
        inventory.AddItem(item);
    }

    /// <summary>
    /// Theft is skipped for an item the player put in during this opening (cancelsAdd), so taking
    /// back your own item is not stealing. For example, if the player drops a dagger in and then
    /// takes it, it leaves playerAddedItems, never enters playerRemovedItems, and the close report
    /// ignores it. The last argument recomputes the same illegal result used above.
    /// </summary>
    public virtual void OnItemRemove(BaseItem item, CharacterBase remover, bool isQuickslot, bool checkIllegal) {
        modifiedInventory = true;
        bool cancelsAdd = playerAddedItems.Contains(item);
        if (checkIllegal && !cancelsAdd) {
            if (IsIllegal(remover)) {
                item.isStolen = true;
                StealAIMessage message = new StealAIMessage();
                message.container = this;
                message.stolenItem = item;
                WorldSingleton<CharacterManager>.Instance.SendVisualAIMessage(remover, transform.position + sightOffset, message);
            }
        }
        if (playerAddedItems.Contains(item)) {
            playerAddedItems.Remove(item);
        } else {
            playerRemovedItems.Add(item);
        }
        CharacterBase.ItemTakeEventType itemEvent = isQuickslot ? CharacterBase.ItemTakeEventType.notifyColorLast : CharacterBase.ItemTakeEventType.notifyImmediate;
        PlayerCharacter.instance.TriggerOnContainerItem(item, false, this, itemEvent, checkIllegal && !cancelsAdd && IsIllegal(remover));
    }
    /// <summary>
    /// Symmetric to OnItemRemove: returning an item taken during this opening removes it from
    /// playerRemovedItems, so it is not reported as stolen at close.
    /// </summary>
    public virtual void OnItemAdd(BaseItem item, CharacterBase adder, bool isQuickslot) {
        modifiedInventory = true;
        if (playerRemovedItems.Contains(item)) {
            playerRemovedItems.Remove(item);
        } else {
            playerAddedItems.Add(item);
        }
        CharacterBase.ItemTakeEventType itemEvent = isQuickslot ? CharacterBase.ItemTakeEventType.notifyColorLast : CharacterBase.ItemTakeEventType.notifyImmediate;
        PlayerCharacter.instance.TriggerOnContainerItem(item, true, this, itemEvent);
    }
}
}
