/*
 * Shared contracts and plain data types for the game: interaction data handed out by interactable
 * objects, camera shake settings, dialog ownership, damage, status effects, batching hooks for
 * navigation, occlusion culling and previews, and several small enums. An IInteractable returns
 * one base record, with a name, outline color and renderer, and icons. It also returns separate
 * primary and alternate interaction records, each carrying its own callback. The second namespace
 * holds the foliage renderer contract, which queries foliage instances by area and asset and
 * manages the set of active cells.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// One interaction option, computed per interactor; onInteract takes a CharacterBase, and
    /// illegal marks the option as illegal.
    /// </summary>
    public struct InteractionData
    {
        public bool enabled;
        public bool illegal;
        public string value;
        public Action<CharacterBase> onInteract;
    }

    /// <summary>
    /// Display data shared by an interactable's options: a name, an outline color paired with
    /// outlineRenderer, and a list of icons.
    /// </summary>
    public struct InteractionBaseData
    {
        public bool enabled;
        public string name;
        public InteractionOutlineColor outlineColor;
        public Renderer outlineRenderer;
        public List<Sprite> icons;
    }

    /// <summary>
    /// none is the first member, so it is the default value (0) of a fresh field.
    /// </summary>
    public enum InteractionOutlineColor
    {
        none,
        white,
        red,
        blue
    }

    /// <summary>
    /// Lets one object offer a primary and an alternate interaction, plus base display data, each
    /// computed for the given interactor.
    /// </summary>
    public interface IInteractable
    {
        GameObject GameObject { get; }
        InteractionBaseData GetBaseInteractionData(CharacterBase interactor);
        InteractionData GetInteractionData(CharacterBase interactor);
        InteractionData GetAltInteractionData(CharacterBase interactor);
    }

    /// <summary>
    /// Serializable, so Unity can store and edit the four shake values as a field.
    /// </summary>
    [System.Serializable]
    public struct CameraShakeValues
    {
        public float roughness;
        public float magnitude;
        public float fadeIn;
        public float fadeOut;
    }
    
    /// <summary>
    /// A dialog owner provides a sphere focus area, a name, a blackboard, its owning component and
    /// a switch for dialog activity.
    /// </summary>
    public interface IDialogOwner
    {
        SphereBounds DialogFocusArea { get; }
        string DialogName { get; }
        NodeCanvas.Framework.IBlackboard Blackboard { get; }
        Component Owner { get; }

        void SetDialogActive(bool active);
    }

    /// <summary>
    /// For scriptable objects that are set up through an explicit Initialize call.
    /// </summary>
    public interface IInitializedScriptableObject
    {
        void Initialize();
    }

    /// <summary>
    /// Both damage methods take a DamageContext and return a float; DamagePoint also takes the hit
    /// position.
    /// </summary>
    public interface IDamagable
    {
        float Damage(float damage, DamageContext context);
        float DamagePoint(float damage, Vector3 position, DamageContext context);
        HealthbarUIData GetHealthbarData();
    }

    /// <summary>
    /// Kinds of event an AI message can describe, from movement to yelling.
    /// </summary>
    public enum AIMessageType
    {
        movement,
        pickupItem,
        stealFromContainer,
        lockpick,
        damageCharacter,
        killCharacter,
        applyEffect,
        yell
    }

    /// <summary>
    /// The level is a float, so fractional levels can be passed.
    /// </summary>
    public interface ILeveledComponent
    {
        void SetLevel(float level);
    }

    /// <summary>
    /// Undefined comes first, so it is the default value.
    /// </summary>
    public enum CompanionType
    {
        Undefined,
        Summon,
        Necromanced,
        Unique,
        Quest
    }

    [Flags]
    public enum StatusEffectVisibility
    {
        /// <summary>
        /// ShowEverywhere is -1, which has every bit set in two's complement, so it contains all
        /// flags. The other three are single bits that combine freely; for example, ShowInHUD |
        /// ShowParticles = 0b101 = 5.
        /// </summary>
        ShowEverywhere = -1,
        ShowInHUD = 0b1,
        ShowInMiscUI = 0b10,
        ShowParticles = 0b100
    }

    /// <summary>
    /// The leveled-effect ApplyEffect returns the resulting instance, while the instance overload
    /// returns a bool and takes an optional stack mode override. Visibility defaults to
    /// ShowEverywhere and saveState defaults to true.
    /// </summary>
    public interface IEffectable
    {
        Transform GetTransform();
        StatusEffectInstance ApplyEffect(LeveledStatusEffect effect, IEffectable applier,
            StatusEffectVisibility statusEffectUI = StatusEffectVisibility.ShowEverywhere, bool saveState = true);
        bool ApplyEffect(StatusEffectInstance effect, IEffectable applier = null,
            StatusEffectData.StackMode? stackMode = null);
        StatusEffectInstance[] ApplyEffects(LeveledStatusEffect[] effect, IEffectable owner = null,
            StatusEffectVisibility statusEffectUI = StatusEffectVisibility.ShowEverywhere, bool saveState = true);
        void RemoveEffect(LeveledStatusEffect effect);
        void RemoveEffect(StatusEffectInstance effect);
        void RemoveEffect(StatusEffectData effect);
        StatusEffectInstance GetCurrentStatusEffect(StatusEffectData effect);
        void RegisterOnStatusEffectApply(Action<StatusEffectInstance> onApply, bool register = true);
    }

    public interface INamedObject
    {
        string GetName();
    }

    /// <summary>
    /// Has the same shape as IOcclusionCullingBatched: a pre step and a post step, each given the
    /// list of cells.
    /// </summary>
    public interface INavigationBatched
    {
        void PreBatch(List<CellData> cells);
        void PostBatch(List<CellData> cells);
    }

    public interface IOcclusionCullingBatched
    {
        void PreBatch(List<CellData> cells);
        void PostBatch(List<CellData> cells);
    }

    public interface IOwnable
    {
        OwnedObject OwnedObject { get; }
    }

    /// <summary>
    /// Pairs the generation hook with an integer order value.
    /// </summary>
    public interface IPrefabCellObject
    {
        void OnPrefabCellGenerate();
        int PrefabCellGenerationOrder { get; }
    }

    /// <summary>
    /// Unlike the cell-batched interfaces, PreBatch takes no cells and has no post step.
    /// </summary>
    public interface IPreviewBatched
    {
        void PreBatch();
    }

    /// <summary>
    /// A quick-loot source provides an inventory, display text, three flags, a per-stack select
    /// callback and a per-stack predicate, HideQuickLootItem.
    /// </summary>
    public interface IQuickLootable
    {
        bool QuickLootEnabled { get; }
        bool QuickLootIlligal { get; }
        bool QuickLootPrimary { get; }
        Inventory QuickLootInventory { get; }
        string QuickLootInteractionText { get; }
        Action<ItemStack> OnItemSelectAction { get; }
        Func<ItemStack, bool> HideQuickLootItem { get; }
    }

    /// <summary>
    /// Returns a bool and gives the direction as an out value; the caster and the spell level are
    /// also passed in.
    /// </summary>
    public interface IRangedSpellEffect
    {
        bool GetAimDirection(Vector3 startPosition, Vector3 targetPosition, CharacterBase caster, float spellLevel,
            out Vector3 direction);
    }

    /// <summary>
    /// Applies itself either to live character data or to a stored character record.
    /// </summary>
    public interface IStaticNPCAffectorVolume
    {
        void ApplyToCharacterData(CharacterData characterData);
        void ApplyToRecord(Garrato.RecordSystem.CharacterRecord characterRecord);
    }

    /// <summary>
    /// Offers explicit on and off calls, plus Toggle.
    /// </summary>
    public interface ISwitchable
    {
        void SwitchOn();
        void SwitchOff();
        void Toggle();
    }

    public enum LocationMode
    {
        SetDistance,
        TargetedDistance
    }

    /// <summary>
    /// Eight mixer groups, valued from music = 0 through rainWeather = 7.
    /// </summary>
    public enum MixerGroup
    {
        music,
        sfx,
        voice,
        ambient,
        ui,
        footstep,
        master,
        rainWeather
    }

    /// <summary>
    /// Values rise from AttackOnSight = 0 to GoodFriend = 4.
    /// </summary>
    public enum RelationshipType
    {
        AttackOnSight,
        WarnAttack,
        Neutral,
        Friend,
        GoodFriend
    }
}

namespace Garrato.FoliageV2
{
    /// <summary>
    /// Interface used by the FoliageRenderer class.
    /// </summary>
    public interface IFoliageRenderer
    {
        void SetAssets(List<IFoliageAsset> assets);
        List<IFoliageAsset> GetAssets();
        IFoliageAsset GetAssetAt(int index);
        /// <summary>
        /// Offers three area queries: by a list of asset IDs, by one asset ID, or over all assets.
        /// In each, precision defaults to Instance and loadedCells defaults to null.
        /// </summary>
        List<FoliageInstance> GetFoliageInArea(List<int> assets, Rect area,
            FoliageRenderer.FoliagePrecision precision = FoliageRenderer.FoliagePrecision.Instance,
            List<CellData> loadedCells = null);

        List<FoliageInstance> GetAllFoliageInArea(Rect area,
            FoliageRenderer.FoliagePrecision precision = FoliageRenderer.FoliagePrecision.Instance,
            List<CellData> loadedCells = null);

        List<FoliageInstance> GetFoliageInArea(int assetID, Rect area,
            FoliageRenderer.FoliagePrecision precision = FoliageRenderer.FoliagePrecision.Instance,
            List<CellData> loadedCells = null);

        /// <summary>
        /// Places one instance, with a color variation, position, rotation and a single float
        /// scale, into the given cell.
        /// </summary>
        void EditorAddInstance(int assetID, int colorVariation, Vector3 position, Quaternion rotation, float scale,
            CellData cell);

        void EditorRemoveInstance(FoliageInstance inst, CellData cell);
        void UpdateActiveCells();
        /// <summary>
        /// SetActiveCells takes a cell list and its center cell; UpdateActiveCells takes no
        /// arguments.
        /// </summary>
        void SetActiveCells(List<CellData> cells, CellData centerCell);
        void UpdateFoliageAssets();
    }
}
