using System;
using System.Collections.Generic;
using System.Linq;
using Garrato;
using Garrato.AI;
using Garrato.Animation;
using Garrato.Audio;
using Garrato.Avatar;
using Garrato.Dialog;
using Garrato.Item;
using Garrato.RecordSystem;
using UnityEngine;

/// <summary>
/// Shared base of the player and of every NPC: owns the character's components (stats,
/// relationships, inventory, equipment, blackboard, graphs, navigator), keeps its movement states
/// (crouching, swimming, climbing, resting, overriding, stun, death), routes damage into the stats
/// and back out as events, and saves and loads all of it through CharacterBaseState.
/// Order of use: spawn (the subclass sets characterData, instance data and avatar), Init, the record
/// is assigned, then CreateState for a fresh character or LoadState for a saved one.
/// </summary>
public class CharacterBase : MonoBehaviour, IDamagable, IInteractable, IEffectable, IDialogOwner, ICharacterAvatarOwner, INavigatorOwner
{
    #region Nested types

    /// <summary>
    /// How an item moved between the player and a container or pickpocket target, so listeners can
    /// tell a single transfer from the summary sent when the inventory closes.
    /// </summary>
    public enum ItemTakeEventType
    {
        notifyImmediate,
        notifyColorLast,
        onTransfer,
        onCloseInventory,
        Dropped
    }

    /// <summary>
    /// Options applied when an NPC is spawned: a race that replaces the data's race, and whether
    /// the character's graphs (dialog and behaviour) are left out.
    /// </summary>
    [Serializable]
    public class SpawnCharacterSettings
    {
        public CharacterRace forceRace;
        public bool disableGraphs;
    }

    /// <summary>
    /// An object parented to one of the avatar's bones, such as a held weapon, an arrow being drawn
    /// or an extra body mesh of an item. Bone is filled by AddAvatarObject.
    /// </summary>
    public class AttachedCharacterMesh
    {
        public GameObject GameObject;
        public BaseItem item;
        /// <summary>
        /// When false the object is hidden while the owner is seen in first person.
        /// </summary>
        public bool enableInFirstPerson = true;
        public Transform Bone { get; set; }
    }

    #endregion

    #region Components and data

    [NonSerialized] public CharacterData characterData;
    [NonSerialized] public CharacterInstanceData characterInstanceData;
    [SerializeField] public CharacterAvatar avatar;
    [NonSerialized] public Navigator personalNavigator;

    /// <summary>
    /// The point that decides when the character is in water; the character's own transform when
    /// none is set.
    /// </summary>
    [SerializeField] public Transform waterInteractor;

    [NonSerialized] public BlackboardWrapper blackboard;
    [NonSerialized] public LazyGraphRunner graphLazyRunner;
    [NonSerialized] public List<DialogStatementModifier> statementModifiers = new List<DialogStatementModifier>();
    [NonSerialized] public List<StatusEffectInstance> currentStatusEffects = new List<StatusEffectInstance>();
    [NonSerialized] public CharacterEquippedSlots equippedItems;

    [NonSerialized] public bool isAiming;
    [NonSerialized] public bool ForceEnableGizmos;

    public CharacterRecord Record { get; set; }
    public SpawnCharacterSettings SpawnSettings { get; set; }

    public CharacterStatsController Stats { get; private set; }
    public CharacterRelationshipController Relationships { get; private set; }
    public Inventory Inventory { get; private set; }
    public QuickSlotController QuickSlotController { get; private set; }
    public CharacterAbilityController AbilityController { get; private set; }
    public CharacterActionController ActionController { get; private set; }
    public CharacterEnemyTracker EnemyTracker { get; private set; }
    public CharacterAnimator animator { get; private set; }
    public CharacterVoice Voice { get; private set; }

    public Navigator Navigator => personalNavigator;
    public Transform Transform => transform;
    public CharacterLooks CharacterLooks => characterInstanceData?.looks;

    public HandStateHandler CurrentHandStateHandler { get; private set; }
    public ItemHandStateHandler CurrentItemHandStateHandler => CurrentHandStateHandler as ItemHandStateHandler;

    #endregion

    #region States

    public bool Dead { get; set; }
    public bool Alive => !Dead;
    public bool GodMode { get; set; }
    public bool IsBusy { get; set; }
    public bool IsRunning { get; set; }
    public bool IsSprinting { get; set; }
    /// <summary>
    /// Setting it goes through EnableCrouching and DisableCrouching, so the same rules apply.
    /// </summary>
    public bool IsCrouching
    {
        get => isCrouching;
        set
        {
            if (value)
            {
                EnableCrouching();
            }
            else
            {
                DisableCrouching();
            }
        }
    }
    public bool IsSwimming { get; private set; }
    public bool IsClimbing { get; private set; }
    public bool IsResting { get; protected set; }
    public bool IsOverriding { get; protected set; }
    public bool IsStunned { get; private set; }
    public bool DialogActive { get; private set; }
    public IClimbable CurrentClimbable { get; private set; }
    public IOverrider Overrider { get; private set; }
    public WaterVolume CurrentWaterVolume { get; private set; }

    /// <summary>
    /// Money held outside the inventory. It may go below zero while a trade is settled.
    /// </summary>
    public int Money { get; set; }

    /// <summary>
    /// True when the eyes are below the surface of the water the character is in.
    /// </summary>
    public bool IsFullyUnderwater => IsSwimming && CurrentWaterVolume != null && EyePosition.y < CurrentWaterVolume.GetSurfaceHeight();

    public virtual bool IsMoving => Navigator != null && Navigator.Velocity.sqrMagnitude > 0.01f;

    public virtual bool IsSprintingAndAllowedTo => IsSprinting && !IsCrouching && !IsSwimming && !IsClimbing && !IsStunned;

    public virtual bool IsInBattleMode => EnemyTracker != null && EnemyTracker.awareEnemies.Count > 0;

    /// <summary>
    /// Whether gaining experience raises this character's level; NPCs keep their level.
    /// </summary>
    protected virtual bool EnableLevelUp => true;

    #endregion

    #region Events

    public Action<DamageContext> OnDeathEvent;
    public Action<DamageContext> OnKillEvent;
    /// <summary>
    /// Raised when this character takes damage, with the final amount.
    /// </summary>
    public Action<float, DamageContext> OnDamageEvent;
    /// <summary>
    /// Raised on the attacker when it damages another character.
    /// </summary>
    public Action<float, DamageContext> OnDamageCharacterEvent;
    public Action<float, DamageContext, Vector3> OnDamageCharacterPointEvent;
    public Action<bool> OnStunStateChange;
    public Action<bool> OnSwimStateChange;
    public Action<bool> OnCrouchStateChange;
    public Action<bool, bool> OnClimbStateChange;
    public Action<bool> OnRestStateChange;
    public Action<StatusEffectInstance> OnStatusEffectAdd;
    public Action<StatusEffectInstance> OnStatusEffectRemove;
    public Action<BaseItem> OnEquip;
    public Action<BaseItem> OnUnEquip;
    public Action OnEquipRefresh;
    /// <summary>
    /// Raised after a completed trade with the items this character gained, the items it gave,
    /// and the merchant as trade partner.
    /// </summary>
    public Action<List<BaseItem>, List<BaseItem>, CharacterBase> OnTradeItems;
    public Action<HandItem> OnSheathEvent;
    public Action<HandItem> OnUnsheathEvent;
    public Action<HandStateHandler> OnHandStateHandlerChange;
    public Action OnCharacterDespawn;
    /// <summary>
    /// New position, old position, and whether it was a far teleport.
    /// </summary>
    public Action<WorldPosition, WorldPosition, bool> OnTeleport;
    public Action<ItemPickup> OnPickup;
    public Action<BaseItem, bool, CharacterBase, ItemTakeEventType> OnPickpocketItem;
    public Action<BaseItem, bool, Container, ItemTakeEventType, bool> OnContainerItem;

    private Action<StatusEffectInstance> onStatusEffectApply;

    #endregion

    private bool isCrouching;
    private readonly List<AttachedCharacterMesh> attachedMeshes = new List<AttachedCharacterMesh>();
    private float lastLimitedEffectDamageTime = float.MinValue;

    #region Interfaces

    GameObject IInteractable.GameObject => gameObject;

    SphereBounds IDialogOwner.DialogFocusArea
    {
        get
        {
            SphereBounds area = characterData.Race.dialogFocusArea.Get();
            return new SphereBounds(area.center + transform.position, area.radius);
        }
    }

    string IDialogOwner.DialogName => GetVisualName();
    NodeCanvas.Framework.IBlackboard IDialogOwner.Blackboard => blackboard?.blackboard;
    Component IDialogOwner.Owner => this;

    BlackboardWrapper ICharacterAvatarOwner.Blackboard => blackboard;
    CharacterData ICharacterAvatarOwner.CharacterData => characterData;
    CharacterEquippedSlots ICharacterAvatarOwner.EquippedSlots => equippedItems;

    public Navigator.NavigatorPhysicsType PhysicsType => Navigator.NavigatorPhysicsType.CharacterController;
    public bool EnableGravity => true;
    public float RigidBodyMass => characterData.Race.physicsMass.Get();
    public bool EnableCollider => true;
    public float ColliderHeight => characterData.Race.physicsHeight.Get();
    public float ColliderRadius => characterData.Race.physicsRadius.Get();
    public Vector3 ColliderCenter => characterData.Race.physicsOffset.Get();

    #endregion

    #region Positions

    /// <summary>
    /// Eye height above the character's origin, from the race.
    /// </summary>
    public Vector3 EyeOffset => new Vector3(0f, characterData != null ? characterData.Race.eyeHeight.Get() : 0f, 0f);

    public virtual Vector3 EyePosition => transform.position + EyeOffset;

    public virtual Vector3 EyeDirection => transform.forward;

    public virtual Vector3 CameraPosition => EyePosition;

    public virtual Vector3 CameraDirection => EyeDirection;

    public virtual Vector3 GetAimDirection()
    {
        return transform.forward;
    }

    /// <summary>
    /// Where projectiles leave the character: the chosen hand, or the eyes without an avatar hand.
    /// </summary>
    public virtual Vector3 GetShootPosition(bool leftHand = false)
    {
        Transform hand = leftHand ? GetLeftHand() : GetRightHand();
        return hand != null ? hand.position : EyePosition;
    }

    public Transform GetRightHand()
    {
        return GetBone("righthand");
    }

    public Transform GetLeftHand()
    {
        return GetBone("lefthand");
    }

    /// <summary>
    /// The eye bone, else the head bone, else the character's own transform.
    /// </summary>
    public Transform GetEyeOrHeadBone()
    {
        return GetBone("eye") ?? GetBone("head") ?? transform;
    }

    private Transform GetBone(string id)
    {
        if (avatar == null)
        {
            return null;
        }
        Transform bone = avatar.FindBoneFromList(id);
        return bone != null ? bone : avatar.FindBone(id);
    }

    public virtual Vector3 GetGravity()
    {
        return Stats != null ? Stats.ModifyGravity.RunStack(Physics.gravity) : Physics.gravity;
    }

    public virtual void SetRotation(Vector3 rotation)
    {
        transform.rotation = Quaternion.Euler(rotation);
    }

    public Transform GetTransform()
    {
        return transform;
    }

    #endregion

    #region Lifecycle

    /// <summary>
    /// Builds the character's components. characterData, characterInstanceData and avatar must be
    /// set first; the state itself comes later from CreateState or LoadState.
    /// </summary>
    public virtual void Init()
    {
        if (characterInstanceData == null)
        {
            characterInstanceData = new CharacterInstanceData();
        }
        if (avatar == null)
        {
            avatar = GetComponentInChildren<CharacterAvatar>();
        }
        if (waterInteractor == null)
        {
            waterInteractor = transform;
        }
        // The looks build against the race before the subclass initiates the avatar: random looks
        // are rolled, stored ones (random off) are rebuilt from their indices.
        CharacterLooks.Init(characterData.Race);
        CharacterLooks.CreateState();

        blackboard = new BlackboardWrapper();

        Stats = new CharacterStatsController(this, EnableLevelUp);
        Stats.Init();
        Relationships = new CharacterRelationshipController(this);
        Inventory = new Inventory(this);
        equippedItems = new CharacterEquippedSlots();
        equippedItems.BuildSlots();
        QuickSlotController = new QuickSlotController();
        QuickSlotController.Init(this);
        AbilityController = new CharacterAbilityController(this);
        Voice = new CharacterVoice(this);

        animator = GetComponent<CharacterAnimator>();
        if (animator == null)
        {
            animator = gameObject.AddComponent<CharacterAnimator>();
        }
        animator.Init(this);

        EnemyTracker = GetComponent<CharacterEnemyTracker>();
        if (EnemyTracker == null)
        {
            EnemyTracker = gameObject.AddComponent<CharacterEnemyTracker>();
        }
        EnemyTracker.Initialize(this);

        ActionController = GetComponent<CharacterActionController>();
        if (ActionController == null)
        {
            ActionController = gameObject.AddComponent<CharacterActionController>();
        }

        graphLazyRunner = new LazyGraphRunner();
        graphLazyRunner.Init(this);
        if (!(SpawnSettings?.disableGraphs ?? false))
        {
            graphLazyRunner.AddGraphAssets(characterData.characterGraphs.Get());
        }
    }

    /// <summary>
    /// Fresh state from the character data: stats, factions, starting money and items.
    /// </summary>
    public virtual void CreateState()
    {
        Dead = false;
        Stats.CreateState();
        Relationships.CreateState();
        Money = (int)(characterData.startingMoney.Get()?.count.GetFloat(Stats.Level) ?? 0f);
        Inventory.AddItems(characterData.GenerateItemList(Stats.Level, characterInstanceData, true), false, true);
        QuickSlotController.CreateState();
        AbilityController.CreateState();
    }

    /// <summary>
    /// Restores a saved state. Inventory comes before equipment and quick slots, which refer to
    /// items by their place in the inventory.
    /// </summary>
    public virtual void LoadState(CharacterBaseState state, SaveReason reason)
    {
        if (state.instanceData != null)
        {
            characterInstanceData = state.instanceData;
            CharacterLooks.Init(characterData.Race);
            CharacterLooks.LoadState();
        }

        Stats.LoadState(state);
        if (state.relationshipState != null)
        {
            Relationships.LoadState(state.relationshipState);
        }
        else
        {
            Relationships.CreateState();
        }

        Money = state.money;

        if (state.inventoryState != null)
        {
            Inventory.LoadState(state.inventoryState);
        }
        if (state.equippedItems != null)
        {
            equippedItems.LoadEquipState(Inventory, state.equippedItems, (slots, item) => EquipItem(slots, item, true));
        }
        if (state.blackboardState != null)
        {
            BlackboardWrapper.LoadBlackboardState(state.blackboardState, blackboard.blackboard);
        }
        if (state.quickslotState != null)
        {
            QuickSlotController.LoadState(state.quickslotState);
        }
        else
        {
            QuickSlotController.CreateState();
        }
        AbilityController.CreateState();

        if (state.appliedEffects != null)
        {
            foreach (StatusEffectState effectState in state.appliedEffects)
            {
                LoadEffect(effectState);
            }
        }

        IsRunning = state.isRunning;
        if (state.isCrouching)
        {
            EnableCrouching();
        }
        Dead = state.isDead;
    }

    public virtual CharacterBaseState SaveState(SaveReason saveReason)
    {
        return SaveState(new CharacterBaseState(), saveReason);
    }

    /// <summary>
    /// Fills the given state (a subclass passes its own state type) and returns it.
    /// </summary>
    public virtual CharacterBaseState SaveState(CharacterBaseState state, SaveReason saveReason)
    {
        state.characterDataParameter = characterData.Save();
        state.instanceData = characterInstanceData;
        state.inventoryState = Inventory.SaveState();
        state.equippedItems = equippedItems.SaveEquipState(Inventory);
        state.blackboardState = BlackboardWrapper.SaveBlackboardState(blackboard.blackboard);
        state.relationshipState = Relationships.SaveState(saveReason);
        state.quickslotState = QuickSlotController.SaveState();

        state.isDead = Dead;
        state.money = Money;
        state.isSwimming = IsSwimming;
        state.isCrouching = IsCrouching;
        state.isRunning = IsRunning;

        state.appliedEffects = new List<StatusEffectState>();
        foreach (StatusEffectInstance effect in currentStatusEffects)
        {
            if (effect.saveState && !effect.isRemoved)
            {
                state.appliedEffects.Add(effect.SaveState());
            }
        }

        Stats.SaveState(state);
        return state;
    }

    /// <summary>
    /// Runs once the character is spawned and its state created or loaded.
    /// </summary>
    public virtual void Start()
    {
        MessagingSystem.SendMessage<CharacterBase>(typeof(CharacterSpawnMessage), this);
    }

    public virtual void Update()
    {
        if (Stats == null)
        {
            return;
        }

        if (!Dead)
        {
            Stats.Update();
        }
        UpdateStatusEffects();
        UpdateWater();
        AbilityController?.Update(Time.deltaTime);
        personalNavigator?.Update();
    }

    public virtual void FixedUpdate()
    {
        personalNavigator?.FixedUpdate();
    }

    /// <summary>
    /// Called by the record right before the character's object is destroyed on despawn.
    /// </summary>
    public virtual void OnDespawn()
    {
        OnCharacterDespawn?.Invoke();
        MessagingSystem.SendMessage<CharacterBase>(typeof(CharacterDespawnMessage), this);
    }

    /// <summary>
    /// Called when a dead body takes over the avatar and inventory; the character's own effects and
    /// look-at stop here because its object is destroyed next.
    /// </summary>
    public void OnTurnIntoDeadBody()
    {
        DisableHeadLookat();
        foreach (StatusEffectInstance effect in currentStatusEffects.ToArray())
        {
            RemoveEffect(effect);
        }
        attachedMeshes.Clear();
    }

    protected virtual void OnDestroy()
    {
        graphLazyRunner?.Destroy();
        personalNavigator?.Destroy();
    }

    public virtual string GetAnalyticsName()
    {
        return characterData != null ? characterData.CharName : name;
    }

    public string GetVisualName()
    {
        if (characterData != null && !string.IsNullOrEmpty(characterData.CharName))
        {
            return characterData.CharName;
        }
        return Record != null ? Record.GetFriendlyName() : name;
    }

    public virtual void DrawRuntimeGizmos()
    {
        personalNavigator?.DrawRuntimeGizmos();
    }

    #endregion

    #region Damage

    public float Damage(float damage, DamageContext context)
    {
        if (context.victim == null)
        {
            context.victim = this;
        }
        return Stats.Damage(damage, context);
    }

    public float DamagePoint(float damage, Vector3 position, DamageContext context)
    {
        if (context.victim == null)
        {
            context.victim = this;
        }
        return Stats.DamagePoint(damage, position, context);
    }

    public HealthbarUIData GetHealthbarData()
    {
        if (Stats == null || Stats.health == null)
        {
            return null;
        }
        return new HealthbarUIData
        {
            name = GetVisualName(),
            health = Stats.health.Percentage,
            level = Stats.Level
        };
    }

    /// <summary>
    /// Called by the stats after every hit. Damage from effects (poison, burning) only triggers the
    /// limited effect reaction once per limitedEffectDamageVFXTime, so a ticking effect does not
    /// flash or shake every frame.
    /// </summary>
    public virtual void OnDamage(float damage, DamageContext context)
    {
        if (context.damageForm == DamageForm.effect && damage > 0f &&
            Time.time >= lastLimitedEffectDamageTime + GarratoMasterData.Instance.limitedEffectDamageVFXTime)
        {
            TriggerLimitedEffectDamage(damage);
        }

        OnDamageEvent?.Invoke(damage, context);

        if (context.attacker != null && context.attacker != this)
        {
            context.attacker.OnDamageCharacterEvent?.Invoke(damage, context);
        }
    }

    /// <summary>
    /// Called for hits that land at a point: blood at the point and the race's hit sounds.
    /// </summary>
    public virtual void OnDamagePoint(float damage, Vector3 position, DamageContext context)
    {
        if (context.attacker != null && context.attacker != this)
        {
            context.attacker.OnDamageCharacterPointEvent?.Invoke(damage, context, position);
        }

        if (damage <= 0f || context.damageForm == DamageForm.effect)
        {
            return;
        }

        if (!context.disableBlood && characterData.Race.bloodParticles.Get() != null)
        {
            GameObject blood = Instantiate(characterData.Race.bloodParticles.Get());
            blood.transform.position = position;
            if (context.attacker != null)
            {
                blood.transform.LookAt(context.attacker.EyePosition);
            }
        }

        List<RaltadexAudioClip> hitSounds = characterData.Race.hitSounds.Get();
        if (hitSounds != null && hitSounds.Count > 0)
        {
            SoundManager.PlayAudioAtPoint(hitSounds, position, MixerGroup.sfx);
        }
    }

    /// <summary>
    /// The rate-limited reaction to effect damage; the player adds a camera shake.
    /// </summary>
    public virtual void TriggerLimitedEffectDamage(float damage)
    {
        lastLimitedEffectDamageTime = Time.time;
        List<RaltadexAudioClip> hitSounds = characterData.Race.hitSounds.Get();
        if (hitSounds != null && hitSounds.Count > 0)
        {
            SoundManager.PlayAudioAtPoint(hitSounds, transform.position, MixerGroup.sfx);
        }
    }

    /// <summary>
    /// Called on the attacker before its outgoing modifiers run.
    /// </summary>
    public virtual void OnAttack(IDamagable victim, DamageContext context)
    {
    }

    /// <summary>
    /// Called on the attacker when its hit counts as a stealth hit: shows the victim race's stealth
    /// hit particles at the hit.
    /// </summary>
    public virtual void OnStealthAttack(DamageContext context)
    {
        CharacterBase victim = context.victim;
        if (victim == null || victim.characterData == null)
        {
            return;
        }
        GameObject particles = victim.characterData.Race.defaultStealthHitParticles.Get();
        if (particles != null)
        {
            GameObject instance = Instantiate(particles);
            instance.transform.position = context.damagePosition != Vector3.zero ? context.damagePosition : victim.EyePosition;
        }
    }

    /// <summary>
    /// Only NPCs that don't notice their attacker can be stealth hit.
    /// </summary>
    public virtual bool IsStealthAttack(float damage, DamageContext context)
    {
        return false;
    }

    public virtual bool AllowedToDamage(CharacterBase victim)
    {
        return victim != null && victim != this;
    }

    /// <summary>
    /// Called by the stats once the character has died (Dead is already set). Tells the listeners,
    /// the attacker and the message bus, closes the eyes and releases the navigator.
    /// </summary>
    public virtual void OnDeath(DamageContext context)
    {
        Dead = true;
        if (IsStunned)
        {
            OnStunStop();
        }
        DisableCrouching();
        isAiming = false;

        if (avatar != null)
        {
            avatar.SetEyesOpen(false);
        }

        if (personalNavigator != null)
        {
            personalNavigator.Destroy();
            personalNavigator = null;
        }

        OnDeathEvent?.Invoke(context);
        MessagingSystem.SendMessage<CharacterBase, DamageContext>(typeof(CharacterDeathMessage), this, context);

        CharacterBase killer = context?.attacker;
        if (killer != null && killer != this)
        {
            killer.OnKillEvent?.Invoke(context);
            MessagingSystem.SendMessage<CharacterBase, DamageContext>(typeof(CharacterKillMessage), killer, context);
        }
    }

    /// <summary>
    /// Stuns for stunTime seconds; the animator's timer ends it through OnStunStop.
    /// </summary>
    public virtual void Stun(Vector3 position, DamageContext context, float stunTime)
    {
        if (Dead)
        {
            return;
        }
        IsStunned = true;
        OnStunStateChange?.Invoke(true);
        if (animator != null)
        {
            animator.StartStun(stunTime);
        }
        else
        {
            OnStunStop();
        }
    }

    public void OnStunStop()
    {
        if (!IsStunned)
        {
            return;
        }
        IsStunned = false;
        OnStunStateChange?.Invoke(false);
    }

    #endregion

    #region Status effects

    public StatusEffectInstance ApplyEffect(LeveledStatusEffect effect, IEffectable applier = null, StatusEffectVisibility statusEffectUI = StatusEffectVisibility.ShowEverywhere, bool saveState = true)
    {
        if (effect == null || effect.StatusEffect == null)
        {
            return null;
        }
        StatusEffectInstance instance = effect.StatusEffect.CreateStatusEffectInstance(effect.Level, effect.Lifetime, statusEffectUI, saveState);
        if (ApplyEffect(instance, applier, effect.StackMode))
        {
            return instance;
        }
        // Stacked into an instance already running, or refused.
        return GetCurrentStatusEffect(effect.StatusEffect);
    }

    /// <summary>
    /// For effects put on this character by another one (its summoner or spawner); applied like
    /// any other effect from that applier.
    /// </summary>
    public StatusEffectInstance ApplyEffect(LeveledStatusEffect effect, IEffectable applier, bool isForeign)
    {
        return ApplyEffect(effect, applier);
    }

    /// <summary>
    /// Applies an instance. When the same effect already runs, the stack mode decides: refill or
    /// add lifetime, add level (up to maxLevel unless it is -1), or nothing; no new instance is
    /// added then and false is returned. A null stack mode always adds the instance.
    /// </summary>
    public bool ApplyEffect(StatusEffectInstance effect, IEffectable applier = null, StatusEffectData.StackMode stackMode = null)
    {
        if (effect == null)
        {
            return false;
        }

        StatusEffectInstance existing = GetCurrentStatusEffect(effect.statusEffect);
        if (existing != null && stackMode != null)
        {
            switch (stackMode.type)
            {
                case StatusEffectData.StackModeType.RefillLifetime:
                    if (existing.GetRemainingLifetime() != -1)
                    {
                        existing.SetRemainingLifetime(Mathf.Max(existing.GetRemainingLifetime(), effect.lifetime));
                    }
                    break;
                case StatusEffectData.StackModeType.AddLifetime:
                    if (existing.GetRemainingLifetime() != -1 && effect.lifetime != -1)
                    {
                        existing.SetRemainingLifetime(existing.GetRemainingLifetime() + effect.lifetime);
                    }
                    break;
                case StatusEffectData.StackModeType.AddLevel:
                    float level = existing.level + stackMode.addLevel;
                    if (stackMode.maxLevel != -1)
                    {
                        level = Mathf.Min(level, stackMode.maxLevel);
                    }
                    existing.SetLevel(level);
                    break;
            }
            return false;
        }

        // Hooks of the effects already on the character see the new one; its own hook, registered
        // by CreateState, does not.
        Action<StatusEffectInstance> hooks = onStatusEffectApply;
        if (!effect.CreateState(this, applier))
        {
            return false;
        }
        currentStatusEffects.Add(effect);
        OnStatusEffectAdd?.Invoke(effect);
        hooks?.Invoke(effect);
        return !effect.isRemoved;
    }

    public StatusEffectInstance[] ApplyEffects(LeveledStatusEffect[] effect, IEffectable owner = null, StatusEffectVisibility statusEffectUI = StatusEffectVisibility.ShowEverywhere, bool saveState = true)
    {
        if (effect == null)
        {
            return new StatusEffectInstance[0];
        }
        StatusEffectInstance[] instances = new StatusEffectInstance[effect.Length];
        for (int i = 0; i < effect.Length; i++)
        {
            instances[i] = ApplyEffect(effect[i], owner, statusEffectUI, saveState);
        }
        return instances;
    }

    public StatusEffectInstance[] ApplyEffects(List<LeveledStatusEffect> effect, IEffectable owner = null, StatusEffectVisibility statusEffectUI = StatusEffectVisibility.ShowEverywhere, bool saveState = true)
    {
        return ApplyEffects(effect?.ToArray(), owner, statusEffectUI, saveState);
    }

    public void RemoveEffect(LeveledStatusEffect effect)
    {
        if (effect != null)
        {
            RemoveEffect(effect.StatusEffect);
        }
    }

    public void RemoveEffect(StatusEffectInstance effect)
    {
        if (effect != null && currentStatusEffects.Remove(effect))
        {
            effect.Remove();
            OnStatusEffectRemove?.Invoke(effect);
        }
    }

    /// <summary>
    /// Removes every running instance of the effect.
    /// </summary>
    public void RemoveEffect(StatusEffectData effect)
    {
        foreach (StatusEffectInstance instance in currentStatusEffects.ToArray())
        {
            if (instance.statusEffect == effect)
            {
                RemoveEffect(instance);
            }
        }
    }

    public StatusEffectInstance GetCurrentStatusEffect(StatusEffectData effect)
    {
        foreach (StatusEffectInstance instance in currentStatusEffects)
        {
            if (instance.statusEffect == effect && !instance.isRemoved)
            {
                return instance;
            }
        }
        return null;
    }

    public void RegisterOnStatusEffectApply(Action<StatusEffectInstance> onApply, bool register = true)
    {
        if (register)
        {
            onStatusEffectApply += onApply;
        }
        else
        {
            onStatusEffectApply -= onApply;
        }
    }

    private void LoadEffect(StatusEffectState state)
    {
        if (state?.statusEffect == null)
        {
            return;
        }
        // The remaining time becomes the lifetime, since loading restarts the timer.
        StatusEffectInstance instance = state.statusEffect.CreateStatusEffectInstance(state.level, state.remainingLifetime, state.visibility, true);
        instance.LoadState(this, state);
        currentStatusEffects.Add(instance);
        OnStatusEffectAdd?.Invoke(instance);
    }

    private void UpdateStatusEffects()
    {
        if (currentStatusEffects.Count == 0)
        {
            return;
        }
        foreach (StatusEffectInstance instance in currentStatusEffects.ToArray())
        {
            if (!instance.isRemoved && !instance.Update())
            {
                RemoveEffect(instance);
            }
        }
    }

    #endregion

    #region Equipment

    public PrimaryHandItem GetPrimaryHandItem()
    {
        return equippedItems?.GetItem(ItemSlotType.Weapon) as PrimaryHandItem;
    }

    public void EquipItem(List<ItemSlotType> slots, EquipItem item, bool mute = false)
    {
        if (slots == null || slots.Count == 0 || item == null)
        {
            return;
        }
        // The first slot goes through the overridable single-slot path; the others hold the same
        // item.
        EquipItem(slots[0], item, mute);
        if (slots.Count > 1)
        {
            equippedItems.SetItem(slots, item);
            item.filledSlots = new List<ItemSlotType>(slots);
        }
    }

    /// <summary>
    /// Puts the item in the slot (clearing what was there), marks it equipped and runs its equip
    /// callbacks, then refreshes the avatar's clothing.
    /// </summary>
    public virtual void EquipItem(ItemSlotType slot, EquipItem item, bool mute = false)
    {
        if (item == null)
        {
            return;
        }
        EquipItem current = equippedItems.GetItem(slot);
        if (current != null && current != item)
        {
            UnequipItem(current, true);
        }

        equippedItems.SetItem(new List<ItemSlotType> { slot }, item);
        item.filledSlots = new List<ItemSlotType> { slot };
        item.equipped = true;
        item.OnEquip(mute);

        OnEquip?.Invoke(item);
        RefreshEquipment();
    }

    public void UnequipItem(ItemSlotType slot, bool mute = false)
    {
        EquipItem item = equippedItems.GetItem(slot);
        if (item != null)
        {
            UnequipItem(item, mute);
        }
    }

    public void UnequipItem(List<ItemSlotType> slots, bool mute = false)
    {
        if (slots == null)
        {
            return;
        }
        foreach (ItemSlotType slot in slots.ToArray())
        {
            UnequipItem(slot, mute);
        }
    }

    /// <summary>
    /// Clears every slot holding the item and runs its unequip callbacks. When the weapon goes,
    /// the hand state handler goes with it.
    /// </summary>
    public virtual void UnequipItem(EquipItem item, bool mute = false)
    {
        if (item == null || !equippedItems.RemoveBaseItem(item))
        {
            return;
        }

        item.equipped = false;
        item.OnUnEquip(mute);
        item.filledSlots = null;

        if (CurrentHandStateHandler != null && GetPrimaryHandItem() == null)
        {
            TriggerHandStateHandlerChange(null);
        }

        OnUnEquip?.Invoke(item);
        RefreshEquipment();
    }

    /// <summary>
    /// Equips the best inventory items into the slots that are still free.
    /// </summary>
    public void AutoEquipInventory()
    {
        List<EquipItem> items = new List<EquipItem>();
        foreach (BaseItem item in Inventory.Items)
        {
            if (item is EquipItem equipItem && !equipItem.equipped && !equippedItems.ContainsItem(equipItem))
            {
                items.Add(equipItem);
            }
        }

        foreach (EquipItem item in items.OrderByDescending(i => i.GetEquipValue()))
        {
            List<ItemSlotType> slots = item.GetEmptySlotList(false);
            if (slots != null)
            {
                EquipItem(slots, item, true);
            }
        }
    }

    private void RefreshEquipment()
    {
        if (avatar != null)
        {
            avatar.ScheduleRefreshClothing();
        }
        OnEquipRefresh?.Invoke();
    }

    public void TriggerHandStateHandlerChange(HandStateHandler handler)
    {
        CurrentHandStateHandler = handler;
        OnHandStateHandlerChange?.Invoke(handler);
    }

    public void OnSheath(HandItem item)
    {
        OnSheathEvent?.Invoke(item);
    }

    public void OnUnSheath(HandItem item)
    {
        OnUnsheathEvent?.Invoke(item);
    }

    public void OnAimStart()
    {
        isAiming = true;
    }

    public void OnAimStop()
    {
        isAiming = false;
    }

    /// <summary>
    /// Parents the object to the bone with the given id (a rig list id such as "righthand", or a
    /// bone name).
    /// </summary>
    public void AddAvatarObject(AttachedCharacterMesh mesh, string boneId)
    {
        if (mesh == null || mesh.GameObject == null)
        {
            return;
        }
        Transform bone = GetBone(boneId);
        if (bone == null)
        {
            Debug.LogError("Could not find bone " + boneId + " on " + GetVisualName());
            bone = transform;
        }
        mesh.Bone = bone;
        mesh.GameObject.transform.SetParent(bone, false);
        mesh.GameObject.transform.localPosition = Vector3.zero;
        mesh.GameObject.transform.localRotation = Quaternion.identity;
        mesh.GameObject.layer = gameObject.layer;
        if (!attachedMeshes.Contains(mesh))
        {
            attachedMeshes.Add(mesh);
        }
    }

    /// <summary>
    /// Moves an already attached object onto the bone with the given id, e.g. after its bone
    /// changed.
    /// </summary>
    public void UpdateAvatarObject(AttachedCharacterMesh mesh, string boneId)
    {
        AddAvatarObject(mesh, boneId);
    }

    /// <summary>
    /// Whether an item is equipped in the given slot.
    /// </summary>
    public bool IsSlotEquipped(ItemSlotType slot)
    {
        return equippedItems != null && equippedItems.GetItem(slot) != null;
    }

    /// <summary>
    /// Detaches the object; with destroy it is destroyed, otherwise the caller keeps it.
    /// </summary>
    public void RemoveAvatarObject(AttachedCharacterMesh mesh, bool destroy = false)
    {
        if (mesh == null)
        {
            return;
        }
        attachedMeshes.Remove(mesh);
        mesh.Bone = null;
        if (mesh.GameObject == null)
        {
            return;
        }
        if (destroy)
        {
            Destroy(mesh.GameObject);
        }
        else
        {
            mesh.GameObject.transform.SetParent(null, true);
        }
    }

    #endregion

    #region Money

    public virtual void AddMoney(int value)
    {
        Money += value;
    }

    /// <summary>
    /// Takes up to the money held and returns how much was taken.
    /// </summary>
    public virtual int RemoveMoney(int value)
    {
        int removed = Mathf.Clamp(value, 0, Mathf.Max(Money, 0));
        Money -= removed;
        return removed;
    }

    #endregion

    #region Movement states

    public virtual bool CanStrafe()
    {
        return isAiming || IsInBattleMode;
    }

    public virtual bool EnableJumpingAndFallingAnims()
    {
        return true;
    }

    public virtual void EnableCrouching()
    {
        if (IsCrouching || IsSwimming || IsClimbing || Dead)
        {
            return;
        }
        isCrouching = true;
        OnCrouchStateChange?.Invoke(true);
    }

    public virtual void DisableCrouching()
    {
        if (!IsCrouching)
        {
            return;
        }
        isCrouching = false;
        OnCrouchStateChange?.Invoke(false);
    }

    public virtual void StartResting()
    {
        IsResting = true;
        OnRestStateChange?.Invoke(true);
    }

    public virtual void StopResting()
    {
        IsResting = false;
        OnRestStateChange?.Invoke(false);
    }

    public virtual void OnStartSwimming()
    {
        DisableCrouching();
        IsSwimming = true;
        OnSwimStateChange?.Invoke(true);
    }

    public virtual void OnEndSwimming()
    {
        IsSwimming = false;
        CurrentWaterVolume = null;
        OnSwimStateChange?.Invoke(false);
    }

    /// <summary>
    /// Swimming starts when the water interactor is inside a water volume and ends when it leaves.
    /// </summary>
    private void UpdateWater()
    {
        if (Dead || waterInteractor == null)
        {
            return;
        }
        WaterVolume water = WaterVolume.Find(waterInteractor.position);
        if (water != null)
        {
            CurrentWaterVolume = water;
            if (!IsSwimming && !IsClimbing)
            {
                OnStartSwimming();
            }
        }
        else if (IsSwimming)
        {
            OnEndSwimming();
        }
    }

    /// <summary>
    /// Starts climbing unless already climbing or swimming; callers check IsClimbing afterwards.
    /// </summary>
    public virtual void EnterClimbing(IClimbable climbable)
    {
        if (climbable == null || IsClimbing || IsSwimming || Dead)
        {
            return;
        }
        DisableCrouching();
        CurrentClimbable = climbable;
        IsClimbing = true;
        OnClimbStateChange?.Invoke(true, false);
    }

    public virtual void LeaveClimbing(IClimbable climbable, bool climbUp)
    {
        if (!IsClimbing || (climbable != null && climbable != CurrentClimbable))
        {
            return;
        }
        IsClimbing = false;
        CurrentClimbable = null;
        OnClimbStateChange?.Invoke(false, climbUp);
    }

    /// <summary>
    /// Hands control to an overrider (a scripted action or attack); null is allowed.
    /// </summary>
    public virtual void EnableOverriding(IOverrider overrider)
    {
        Overrider = overrider;
        IsOverriding = true;
    }

    public virtual void DisableOverriding()
    {
        Overrider = null;
        IsOverriding = false;
    }

    public void SetHeadLookat(CharacterAvatar.LookAtMode mode, Vector3 position)
    {
        if (avatar != null)
        {
            avatar.UpdateLookAt(mode, position);
        }
    }

    public void DisableHeadLookat()
    {
        if (avatar != null)
        {
            avatar.DisableLookAt();
        }
    }

    #endregion

    #region Teleporting

    /// <summary>
    /// Moves within the loaded area.
    /// </summary>
    public void TeleportClose(Vector3 position)
    {
        Teleport(position, null, false);
    }

    /// <summary>
    /// Moves anywhere, possibly to another map; the record follows so a despawned character
    /// respawns at the new place.
    /// </summary>
    public virtual void TeleportFar(Vector3 position, MapData map = null, bool reloadNPCs = false)
    {
        Teleport(position, map, true);
    }

    private void Teleport(Vector3 position, MapData map, bool isFar)
    {
        MapData currentMap = WorldManager.instance != null ? WorldManager.instance.currentMap : null;
        WorldPosition oldPosition = new WorldPosition(transform.position, currentMap);
        WorldPosition newPosition = new WorldPosition(position, map != null ? map : currentMap);

        if (personalNavigator != null)
        {
            personalNavigator.Teleport(position);
        }
        else
        {
            transform.position = position;
        }

        if (Record != null && Record.transform != null)
        {
            Record.transform.position = position;
            if (newPosition.map != null)
            {
                Record.transform.mapID = newPosition.map.id;
            }
        }

        OnTeleport?.Invoke(newPosition, oldPosition, isFar);
    }

    #endregion

    #region Interaction and dialog

    public virtual InteractionBaseData GetBaseInteractionData(CharacterBase interactor)
    {
        return new InteractionBaseData { enabled = !Dead, name = GetVisualName() };
    }

    public virtual InteractionData GetInteractionData(CharacterBase interactor)
    {
        return new InteractionData();
    }

    public virtual InteractionData GetAltInteractionData(CharacterBase interactor)
    {
        return new InteractionData();
    }

    public void SetDialogActive(bool active)
    {
        DialogActive = active;
    }

    public void TriggerOnPickup(ItemPickup pickup)
    {
        OnPickup?.Invoke(pickup);
    }

    #endregion

    #region Sounds

    /// <summary>
    /// Plays one of the clips, at the character when positional, else as a flat sound.
    /// </summary>
    public void PlaySound(List<RaltadexAudioClip> clips, float volume = 1f, bool positional = true, MixerGroup group = MixerGroup.sfx)
    {
        if (clips == null || clips.Count == 0)
        {
            return;
        }
        if (positional)
        {
            SoundManager.PlayAudioAtPoint(clips, transform.position, group, volume);
        }
        else
        {
            SoundManager.PlayAudio(clips, group, volume);
        }
    }

    public void PlaySound(RaltadexAudioClip clip, float volume = 1f, bool positional = true, MixerGroup group = MixerGroup.sfx)
    {
        if (clip != null)
        {
            PlaySound(new List<RaltadexAudioClip> { clip }, volume, positional, group);
        }
    }

    /// <summary>
    /// The rustle of what the character wears: armour shuffle sounds, and the shuffle of hand items
    /// carried sheathed.
    /// </summary>
    public void PlayEquipmentShuffle(float volume = 0.5f)
    {
        if (equippedItems == null)
        {
            return;
        }
        List<RaltadexAudioClip> clips = new List<RaltadexAudioClip>();
        foreach (EquipItem item in equippedItems.GetAllItems())
        {
            RaltadexAudioClipList list = null;
            if (item is ArmorItem armor)
            {
                list = armor.itemData.armorShuffleSounds.Get();
            }
            else if (item is HandItem handItem)
            {
                list = handItem.itemData.sheathedShuffleSounds.Get();
            }
            if (list?.audioClips != null)
            {
                clips.AddRange(list.audioClips);
            }
        }
        PlaySound(clips, volume, true, MixerGroup.sfx);
    }

    /// <summary>
    /// One footstep: the race's footstep sound against the material under the feet.
    /// </summary>
    public virtual void PlayFootstep()
    {
        MaterialSound feet = characterData.Race.GetMaterialSound(IsSwimming);
        if (feet == null)
        {
            return;
        }
        List<RaltadexAudioClip> clips = null;
        if (Physics.Raycast(transform.position + Vector3.up * 0.5f, Vector3.down, out RaycastHit hit, 1.5f, GarratoGame.GetStaticLayers()))
        {
            MaterialSoundObject ground = hit.collider.GetComponentInParent<MaterialSoundObject>();
            if (ground != null)
            {
                clips = ground.GetFootstep(feet, hit.point);
            }
        }
        if (clips == null && feet.interactions != null && feet.interactions.Count > 0)
        {
            clips = feet.interactions[0].sounds;
        }
        PlaySound(clips, 1f, true, MixerGroup.footstep);
    }

    #endregion
}
