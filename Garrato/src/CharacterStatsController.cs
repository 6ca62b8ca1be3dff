/*
 * Holds a character's RPG state (level, experience, attributes, skills, traits, and the four
 * bounded pools for health, stamina, mana and breath) and derives gameplay numbers from it using
 * balance settings and per-value modifier stacks. For players, Init should run first, because it
 * registers perks and assigns majorSkills. CreateState then builds a fresh state, or LoadState
 * rebuilds one from a save; both end in CalculateRangeStats, which sizes the pools. On each tick,
 * Update drains or regenerates stamina, mana and breath. An incoming hit is scored by
 * CalculateDamage and applied by Damage, which may call Kill; OnDeathWaiting listeners can defer
 * that death. Experience builds up into saved level-ups that SavedLevelUp applies later.
 */
using System;
using System.Collections.Generic;
using Garrato.Item;
using Garrato.RecordSystem;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// Marked serializable so that Unity can store the [SerializeField] fields below as part of
    /// whatever object holds this controller.
    /// </summary>
    [SerializableAttribute]
    public class CharacterStatsController
    {
        /// <summary>
        /// When at least one listener is attached, a non-forced Kill does not kill. Instead it sets
        /// deathWaiting and raises this with the killing context; only a later Kill with force set
        /// to true completes the death.
        /// </summary>
        public Action<DamageContext> OnDeathWaiting;

        [SerializeField] private CharacterBase character;
        [SerializeField] private CharacterData characterData;
        /// <summary>
        /// Copied from the constructor. When false, LevelUp returns at once, so experience still
        /// accumulates but no level-ups are ever saved.
        /// </summary>
        [SerializeField] private bool enabledLevelUp;

        /// <summary>
        /// Experience carried toward the next level. LevelUp subtracts the requirement it consumed,
        /// so this holds the remainder rather than a lifetime total.
        /// </summary>
        [SerializeField] private int experiencePoints = 0;

        public int ExperiencePoints
        {
            get { return experiencePoints; }
        }

        /// <summary>
        /// Level-ups earned through experience but not yet applied. Level plus this count is the
        /// effective level used for XP requirements and the level cap, and SavedLevelUp moves one
        /// of them into Level.
        /// </summary>
        [SerializeField] private int savedLevelUps;

        public bool DeathWaiting { get => deathWaiting; }

        /// <summary>
        /// Experience needed at the current Level, truncated to int. Unlike AddExperiencePoints, it
        /// does not add savedLevelUps.
        /// </summary>
        public int XPRequirement
        {
            get { return (int)RPGBalance.Instance.characterXPRequirement.Evaluate(Level); }
        }

        [SerializeField]
        private int level;

        public int Level
        {
            get => level;
            // The clamp runs only through this setter; CreateState and LoadState write the level
            // field directly.
            private set
            {
                level = value;
                if (level > RPGBalance.Instance.levelCap) level = RPGBalance.Instance.levelCap;
            }
        }

        public int SavedLevelUps
        {
            get { return savedLevelUps; }
        }

        [SerializeField] public CharAttributes attributes;
        [SerializeField] public CharSkills skills;
        /// <summary>
        /// Pools are created by CalculateRangeStats; each has a current Value and a MaximumValue,
        /// and the Set/Add methods below write Value directly.
        /// </summary>
        [SerializeField] public CharMaxedStatValue health;
        [SerializeField] public CharMaxedStatValue stamina;
        [SerializeField] public CharMaxedStatValue mana;
        [SerializeField] public CharMaxedStatValue breath;

        /// <summary>
        /// Trait ids. CreateState fills them from character data, LoadState replaces them with the
        /// saved list, and HasTrait searches them.
        /// </summary>
        [SerializeField] public List<string> traits;
        /// <summary>
        /// Final multiplier in GetMovementSpeed, applied after the state-specific speed and its
        /// modifier stack.
        /// </summary>
        [SerializeField] public float speedBoost = 1;

        [SerializeField] protected List<Perk> perks;
        /// <summary>
        /// Assigned only in Init and passed to skill generation for players in CreateState,
        /// LoadState and DebugModifyInitialLevel.
        /// </summary>
        [SerializeField] protected List<string> majorSkills;

        /// <summary>
        /// Each stack is seeded with a base value by the method that uses it, and its RunStack
        /// result replaces that value.
        /// </summary>
        public EventStack<float, DamageContext> ModifyDamageIn;
        public EventStack<float, DamageContext> ModifyDamageOut;
        public EventStack<float, DamageContext> ModifyCritialHitProb;
        public EventStack<float, DamageContext> ModifyCritialHitDamage;
        public EventStack<float, ArmorItem, DamageContext> ModifyArmorValue;
        public EventStack<float> ModifyFallDamage;
        public EventStack<float> ModifyBaseSpeed;
        public EventStack<float> ModifyWalkSpeed;
        public EventStack<float> ModifyCrouchSpeed;
        public EventStack<float> ModifyRunSpeed;
        public EventStack<float> ModifySprintSpeed;
        public EventStack<float> ModifyJumpSpeed;
        public EventStack<float> ModifyCarryWeight;
        public EventStack<float> ModifyMoveSoundIntensity;
        public EventStack<float> ModifyStealthMod;
        public EventStack<Vector3> ModifyGravity;
        public EventStack<float> ModifyExperienceGain;
        public EventStack<float, ItemData, bool> ModifyStaminaActionUsage;
        public EventStack<float> ModifyStaminaRegen;
        public EventStack<float> ModifyStaminaMoveLoss;
        public EventStack<float> ModifyDisguise;
        public EventStack<float> ModifyAttackSpeed;
        public EventStack<float, DamageType> ModifyDamageTypeResistence;
        public Action<float, DamageContext> OnCriticalHit;
        public Action<int> OnLevelUp;

        public Action OnNotEnoughManaEvent;
        public Action OnNotEnoughStaminaEvent;

        /// <summary>
        /// Time.time when the player's stamina last became empty. UpdateStamina skips ticks while
        /// stamina is exactly 0 and less than rangedStatPauseOnEmptyTime seconds have passed since
        /// then; the field starts at 0.
        /// </summary>
        float lastStaminaEmptyTime;
        float lastManaEmptyTime;

        /// <summary>
        /// True between a deferred Kill and the forced Kill that completes it. While set,
        /// CalculateDamage returns 0 and non-forced Kill calls are ignored.
        /// </summary>
        private bool deathWaiting;

        /// <summary>
        /// Creates every modifier stack up front so they exist before Init or CreateState run; the
        /// stat pools stay unset until CalculateRangeStats. OnKillCharacter is subscribed here, so
        /// it runs whenever this character raises OnKillEvent.
        /// </summary>
        public CharacterStatsController(CharacterBase character, bool enableLevelUp)
        {
            this.character = character;
            characterData = character.characterData;
            enabledLevelUp = enableLevelUp;
            ModifyDamageIn = new EventStack<float, DamageContext>();
            ModifyDamageOut = new EventStack<float, DamageContext>();
            ModifyBaseSpeed = new EventStack<float>();
            ModifyJumpSpeed = new EventStack<float>();
            ModifyWalkSpeed = new EventStack<float>();
            ModifyRunSpeed = new EventStack<float>();
            ModifySprintSpeed = new EventStack<float>();
            ModifyCrouchSpeed = new EventStack<float>();
            ModifyFallDamage = new EventStack<float>();
            ModifyGravity = new EventStack<Vector3>();
            ModifyDisguise = new EventStack<float>();
            ModifyMoveSoundIntensity = new EventStack<float>();
            ModifyStealthMod = new EventStack<float>();
            ModifyArmorValue = new EventStack<float, ArmorItem, DamageContext>();
            ModifyCritialHitProb = new EventStack<float, DamageContext>();
            ModifyCritialHitDamage = new EventStack<float, DamageContext>();
            ModifyStaminaActionUsage = new EventStack<float, ItemData, bool>();
            ModifyExperienceGain = new EventStack<float>();
            ModifyStaminaRegen = new EventStack<float>();
            ModifyStaminaMoveLoss = new EventStack<float>();
            ModifyCarryWeight = new EventStack<float>();
            ModifyAttackSpeed = new EventStack<float>();
            ModifyDamageTypeResistence = new EventStack<float, DamageType>();

            character.OnKillEvent += OnKillCharacter;
        }

        /// <summary>
        /// Creates the character state for primary state that actually non serialized.
        /// </summary>
        public void CreateState()
        {
            // The starting level is evaluated from character data for the character's current
            // position and the current world map.
            level = character.characterData.startingLevel.Get().GetValue(character.transform.position,
                WorldManager.instance.currentMap);
            attributes = new CharAttributes();
            attributes.Init(character.characterData.startingAttributes.Get());


            #region FAKE USER DATA

            // Editor-only fallback: a player started from the editor without creation data gets
            // every attribute base value set to 10 before skills and pools are derived from them.
            if (this.character is PlayerCharacter && Application.isEditor &&
                ((PlayerRecord)this.character.Record).CreationData == null)
            {
                // Generate default data if the game is run from the editor scene with no data
                foreach (KeyValuePair<string, CharStatValue> attr in attributes.stats)
                {
                    attr.Value.BaseValue = 10;
                }
            }

            #endregion

            // Only players should get major/minor skills from birthsigns
            if (this.character is PlayerCharacter)
            {
                // Players derive skills from level, attributes and majorSkills, so the attribute
                // overrides above must come first; every other character gets level-only skills.
                skills = RPGCalculations.GenerateIntialSkillsBasedOnAttributes(this.Level, attributes, majorSkills);
            }
            else
            {
                skills = RPGCalculations.GenerateIntialSkillsBasedOnLevel(this.Level);
            }

            traits = new List<string>();
            foreach (TraitType trait in character.characterData.traits.Get())
            {
                traits.Add(trait.id);
            }


            bool isPlayer = this.character as PlayerCharacter != null;
            // Runs after attributes are final. Pools left over from an earlier state keep their
            // current values, while a fresh controller starts with full pools.
            CalculateRangeStats(isPlayer);

            #region FAKE USER DATA

            // One-shot flag, cleared before use, so only the next player state created gets
            // attributes of 10 and skills of 50. This runs after CalculateRangeStats, so the pool
            // maxima still reflect the earlier attribute values.
            if (isPlayer && PlayerCharacter.debugFillStats)
            {
                PlayerCharacter.debugFillStats = false;
                foreach (KeyValuePair<string, CharStatValue> attr in attributes.stats)
                {
                    attr.Value.BaseValue = 10;
                }

                foreach (KeyValuePair<string, CharStatValue> skill in skills.stats)
                {
                    skill.Value.BaseValue = 50;
                }
            }
            #endregion
        }

        /// <summary>
        /// Initialize stats controller data.
        /// </summary>
        public void Init()
        {
            // Replaces any previous perk list. Each perk asset is instantiated so this character
            // works on its own copy, then registered against this character.
            this.perks = new List<Perk>();

            foreach (Perk perk in characterData.perks.Get())
            {
                Perk perkInstatnce = GameObject.Instantiate(perk);
                perks.Add(perkInstatnce);
                perkInstatnce.RegisterPerk(character);
            }

            this.majorSkills = characterData.majorSkills.Get().GetMajorSkills();
        }

        /// <summary>
        /// Loads serialized data into primary data.
        /// </summary>
        /// <param name="state"></param>
        public void LoadState(CharacterBaseState state)
        {
            // Rebuilds the same baseline as CreateState so that attributes, skills and all four
            // pools exist, then overwrites them with saved states. The order matters because
            // LoadState is then called on the pool objects that CalculateRangeStats creates.
            this.level = state.level;
            attributes = new CharAttributes();
            attributes.Init(character.characterData.startingAttributes.Get());
            // Only players should get major/minor skills from birthsigns
            if (this.character is PlayerCharacter)
            {
                skills = RPGCalculations.GenerateIntialSkillsBasedOnAttributes(this.Level, attributes, majorSkills);
            }
            else
            {
                skills = RPGCalculations.GenerateIntialSkillsBasedOnLevel(this.Level);
            }

            bool isPlayer = this.character as PlayerCharacter != null;
            CalculateRangeStats(isPlayer);

            health.LoadState(state.healthState);
            stamina.LoadState(state.staminaState);
            mana.LoadState(state.manaState);
            breath.LoadState(state.breathState);


            attributes.LoadState(state.attributesState);
            skills.LoadState(state.skillsState);
            this.experiencePoints = state.experiencePoints;
            this.savedLevelUps = state.savedLevelUps;
            // The list from the state object is kept by reference, not copied.
            this.traits = state.traits;
        }

        /// <summary>
        /// Serializes data into data able to be stored.
        /// </summary>
        /// <returns></returns>
        public CharacterBaseState SaveState(CharacterBaseState state)
        {
            // Writes into the caller's state object and returns that same object; fields not
            // handled here keep whatever the caller put in them. The traits list is shared by
            // reference.
            state.healthState = health.SaveState();
            state.staminaState = stamina.SaveState();
            state.manaState = mana.SaveState();
            state.breathState = breath.SaveState();

            state.attributesState = attributes.SaveState();
            state.skillsState = skills.SaveState();
            state.experiencePoints = this.experiencePoints;
            state.savedLevelUps = this.savedLevelUps;
            state.level = this.Level;
            state.traits = this.traits;

            return state;
        }

        /// <summary>
        /// Get the corresponding stat data for character given it's string id.
        /// </summary>
        /// <param name="statId"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public CharStatValue GetStat(string statId)
        {
            // Skills are searched before attributes, so an id present in both resolves to the
            // skill. An unknown id throws instead of returning null.
            if (skills.stats.ContainsKey(statId))
            {
                return skills.GetStat(statId);
            }
            else if (attributes.stats.ContainsKey(statId))
            {
                return attributes.GetStat(statId);
            }

            throw new Exception("Failed to find stat " + statId);
        }

        /// <summary>
        /// Returns if indicated trait is on the character.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool HasTrait(string id)
        {
            // Linear search of the trait id list; if traits is still null, this throws a
            // NullReferenceException.
            return traits.Contains(id);
        }

        /// <summary>
        /// Debug command for modifying the initial level of character.
        /// </summary>
        /// <param name="level"></param>
        public void DebugModifyInitialLevel(int level)
        {
            // Goes through the Level setter, so the value is capped at levelCap. Skills are
            // regenerated from scratch, discarding any trained values.
            Level = level;

            if (this.character is PlayerCharacter)
            {
                skills = RPGCalculations.GenerateIntialSkillsBasedOnAttributes(this.Level, attributes, majorSkills);
            }
            else
            {
                skills = RPGCalculations.GenerateIntialSkillsBasedOnLevel(this.Level);
            }

            bool isPlayer = this.character as PlayerCharacter != null;

            // Clearing all four pools makes CalculateRangeStats create them full at the new maxima
            // instead of keeping their current values.
            health = null;
            stamina = null;
            mana = null;
            breath = null;

            CalculateRangeStats(isPlayer);
        }

        /// <summary>
        /// Calculates and resets the rate stat maximum values
        /// </summary>
        /// <summary>
        /// Recalculates for this controller's own character, player or not.
        /// </summary>
        public void CalculateRangeStats()
        {
            CalculateRangeStats(this.character is PlayerCharacter);
        }

        /// <summary>
        /// Derives the four pool maxima from base attribute values, the level, the balance sheet
        /// and the starting-attribute multipliers. Each pool is replaced by a new object: an
        /// existing pool passes its current Value on, and a null pool starts full.
        /// </summary>
        public void CalculateRangeStats(bool isPlayer)
        {
            float endurance = attributes.stats[CoreStats.endurance].BaseValue;
            float intelligence = attributes.stats[CoreStats.intelligence].BaseValue;
            float strength = attributes.stats[CoreStats.strength].BaseValue;
            float agility = attributes.stats[CoreStats.agility].BaseValue;

            var attributesData = character.characterData.startingAttributes.Get();
            // The level is read through character.Stats rather than this instance's own level
            // field.
            float level = character.Stats.level;
            float healthAdd = RPGBalanceSheet.Instance.maxHealthAdd;
            float healthMultPerLvl = RPGBalanceSheet.Instance.maxHealthMultAttrPerLvl;
            float healthEnduranceAddPerLvl = RPGBalanceSheet.Instance.maxHealthAddPerAttr;
            float healthAddPerLvl = RPGBalanceSheet.Instance.maxHealthAddPerLvl;

            // Example with add 50, per-attribute 2, multiplier per level 0.1, add per level 5,
            // endurance 40 and level 10: 50 + 80 + 10 * (4 + 5) = 220, before the race and balance
            // multipliers below.
            float newMaxHealth = healthAdd + healthEnduranceAddPerLvl * endurance +
                                 level * (endurance * healthMultPerLvl + healthAddPerLvl);

            newMaxHealth *= attributesData.healthMultiplier * RPGBalanceSheet.Instance.maxHealthMult;
            if (isPlayer)
            {
                newMaxHealth *= RPGBalanceSheet.Instance.maxHealthPlayerMult;
            }

            // The floor is applied before difficulty scaling, so a negative difficulty can still
            // pull the maximum below minMaxHealth.
            newMaxHealth = Mathf.Max(RPGBalance.Instance.minMaxHealth, newMaxHealth);

            float difficultyMultiplier =
                isPlayer ? RPGBalance.Instance.difficultyPlayerHealthMultiplier : RPGBalance.Instance.difficultyNPCHealthMultiplier;
            float difficulty = GarratoMaster.Instance.buildSettings.difficultyScale;
            // Only the magnitude of difficulty scales the change, and its sign decides between
            // adding and subtracting. Example: maximum 200, difficulty -0.5 and multiplier 1 give
            // a change of 100 and a final maximum of 100.
            float healthMod = newMaxHealth * Math.Abs(difficulty) * difficultyMultiplier;

            if (difficulty > 0)
            {
                newMaxHealth += healthMod;
            }
            else
            {
                newMaxHealth -= healthMod;
            }

            float healthValue = health == null ? newMaxHealth : health.Value;
            health = new CharMaxedStatValue(healthValue, newMaxHealth);

            float manaAdd = RPGBalanceSheet.Instance.maxManaAdd;
            float manaMultPerLvl = RPGBalanceSheet.Instance.maxManaMultAttrPerLvl;
            float manaIntelligenceAddPerLvl = RPGBalanceSheet.Instance.maxManaAddPerAttr;
            float manaAddPerLvl = RPGBalanceSheet.Instance.maxManaAddPerLvl;

            // Unlike health, the intelligence term multiplies the whole sum, so intelligence 0
            // gives maximum mana 0. Example: add 20, per-attribute 1, intelligence 30, level 5,
            // per level 2, multiplier 0.05 gives (20 + 30 + 10) * 1.5 = 90.
            float maxMana = (manaAdd + manaIntelligenceAddPerLvl * intelligence +
                             level * manaAddPerLvl) * (intelligence * manaMultPerLvl);
            maxMana *= attributesData.manaMultiplier;
            float manaValue = mana == null ? maxMana : mana.Value;
            mana = new CharMaxedStatValue(manaValue, maxMana);

            float staminaAdd = RPGBalanceSheet.Instance.maxStaminaAdd;
            float staminaMultPerLvl = RPGBalanceSheet.Instance.maxStaminaMultAttrPerLvl;
            float staminaAgilityAddPerLvl = RPGBalanceSheet.Instance.maxStaminaAddPerAttr;
            float staminaAddPerLvl = RPGBalanceSheet.Instance.maxStaminaAddPerLvl;

            // Stamina uses the average of agility and strength; for example, agility 40 and
            // strength 60 give 50, which feeds into the same formula shape as mana.
            float staminaAgility = (agility + strength) / 2f;
            float maxStamina = (staminaAdd + staminaAgilityAddPerLvl * staminaAgility +
                                level * staminaAddPerLvl) * (staminaAgility * staminaMultPerLvl);
            maxStamina *= attributesData.staminaMultiplier;
            float staminaValue = stamina == null ? maxStamina : stamina.Value;
            stamina = new CharMaxedStatValue(staminaValue, maxStamina);

            float breathAdd = RPGBalanceSheet.Instance.maxBreathAdd;
            float breathEnduranceAdd = endurance * RPGBalanceSheet.Instance.maxBreathAddPerAttr;

            // Breath ignores level and the race multipliers: it is a flat base plus endurance
            // times the per-attribute amount.
            float maxBreath = breathAdd + breathEnduranceAdd;
            float breathValue = breath == null ? maxBreath : breath.Value;
            breath = new CharMaxedStatValue(breathValue, maxBreath);
        }

        /// <summary>
        /// Tick of the stats controller. Controls all action based tick changes
        /// </summary>
        public void Update()
        {
            // Runs once per tick in this order: stamina, mana, then breath. The breath step can
            // deal damage and so reach Kill.
            UpdateStamina(character.IsMoving);
            UpdateMana(character.IsMoving);
            UpdateBreath();
        }

        /// <summary>
        /// Is within this race group checker.
        /// </summary>
        /// <param name="group"></param>
        /// <returns></returns>
        public bool IsInRaceGroup(RaceGroup group)
        {
            return group.IsInGroup(character);
            
        }

        /// <summary>
        /// Is within this race group checker by race group id.
        /// </summary>
        /// <param name="groupID"></param>
        /// <returns></returns>
        public bool IsInRaceGroup(string groupID)
        {
            // Matches only by groupID among the race's own group list, whereas the overload above
            // asks the group to test the character.
            foreach (RaceGroup group in characterData.Race.raceGroups.Get())
            {
                if (group.groupID == groupID)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Get the damage percentage this character resistances to the indicated damage type.
        /// </summary>
        /// <param name="damageType"></param>
        /// <returns></returns>
        float GetDamageTypeResistance(DamageType damageType)
        {
            // Starts at 0, so a damage type with no entry has no base resistance. Only the first
            // matching entry is used, and then the modifiers run on it.
            float damageResistanceValue = 0f;

            foreach (DamageTypeResistance damageTypeResistance in characterData.damageTypeResistances.Get())
            {
                if (damageTypeResistance.damageType.MatchesDamageType(damageType))
                {
                    damageResistanceValue = damageTypeResistance.damageResistance;
                    break;
                }
            }

            damageResistanceValue = ModifyDamageTypeResistence.RunStack(damageResistanceValue, damageType);
            return damageResistanceValue;
        }

        /// <summary>
        /// Logic for intial health processing before a damage event is triggered.
        /// </summary>
        /// <param name="damage"></param>
        /// <param name="context"></param>
        /// <param name="logSteps"></param>
        /// <returns></returns>
        public float CalculateDamage(float damage, DamageContext context, bool logSteps = false)
        {
            // A character that is dead, or whose death is deferred, takes no damage; no attacker
            // hooks, logs or events run.
            if (character.Dead || deathWaiting)
            {
                return 0;
            }

            if (logSteps) RPGConsole.StepLog(damage, "input");

            // Stealth hits are scaled before any other modifier, so outgoing modifiers and armor
            // see the boosted value.
            if (character.IsStealthAttack(damage, context))
            {
                damage = damage * RPGBalance.Instance.stealthHitMultiplier;
                context.attacker.OnStealthAttack(context);
                if (logSteps) RPGConsole.StepLog(damage, "stealth hit");
            }

            // The attacker's OnAttack is raised before its outgoing damage modifiers are applied.
            if (context.attacker != null)
            {
                context.attacker.OnAttack(character, context);
            }

            if (context.attacker != null)
            {
                damage = context.attacker.Stats.ModDamageOut(damage, context);
            }

            if (logSteps) RPGConsole.StepLog(damage, "mod damage out");

            // The defender's primary hand item may reshape incoming damage; a null result from it
            // leaves the damage unchanged.
            if (character.GetPrimaryHandItem() != null)
            {
                damage = character.GetPrimaryHandItem()?.ModifyDamageIn(damage, context) ?? damage;
                if (logSteps) RPGConsole.StepLog(damage, "weapon");
            }

            // A non-positive value after the outgoing and weapon steps ends processing: OnDamage
            // is raised with that value and 0 is returned, so resistance, armor and critical hits
            // are skipped.
            if (damage <= 0)
            {
                character.OnDamage(damage, context);
                if (logSteps) RPGConsole.ClearLog();
                return 0f;
            }

            // Resistance is a fraction: 0.25 keeps 75% of the damage. Values above 1 turn damage
            // negative, and values below 0 increase it.
            damage *= 1 - GetDamageTypeResistance(context.damageType);
            if (logSteps) RPGConsole.StepLog(damage, "resistance");

            float armorValue = 0;
            // Only physical damage consults equipped armor; the total rating then acts as a flat
            // damage threshold.
            if (context.damageForm == DamageForm.physical)
            {
                float armorRating = GetArmorRating(context);
                if (armorRating > 0)
                {
                    if (logSteps) RPGConsole.StepLog("(armor rating = " + armorRating + ")");
                    armorValue += armorRating;
                }
            }

            if (armorValue > 0)
            {
                if (logSteps) RPGConsole.StepLog("(damage threshold = " + armorValue + ")");
                // Armor subtracts a flat amount but never brings damage below
                // maxDamageThresholdMult of itself. Example: 20 damage, armor 15 and multiplier
                // 0.2 give max(5, 4) = 5; with armor 30, the floor gives 4.
                damage = Mathf.Max(damage - armorValue, damage * RPGBalanceSheet.Instance.maxDamageThresholdMult);
                if (logSteps) RPGConsole.StepLog(damage, "damage threshold");
            }

            // Incoming modifiers run after armor and before any critical hit.
            damage = ModifyDamageIn.RunStack(damage, context);
            if (logSteps) RPGConsole.StepLog(damage, "mod damage in");

            // Only an exact zero ends early here; a negative value from the modifiers continues to
            // the critical-hit step and is returned.
            if (damage == 0)
            {
                character.OnDamage(damage, context);
                if (logSteps) RPGConsole.ClearLog();
                return 0f;
            }

            // dont apply critical to effects
            if (context.damageForm != DamageForm.effect && context.criticalHitChanceMultiplier != -1)
            {
                // A criticalHitChanceMultiplier of -1 disables critical hits. Otherwise it is the
                // starting probability for the modifiers and is compared against Random.value, so
                // 0.1 gives about a 10% chance.
                float criticalHitChance = ModifyCritialHitProb.RunStack(context.criticalHitChanceMultiplier, context);

                if (UnityEngine.Random.value < criticalHitChance)
                {
                    // CritialHit both scales the damage and spawns particles. The context flag is
                    // set before OnCriticalHit, so listeners see wasCriticalHit as true.
                    damage = CritialHit(damage, context);
                    context.wasCriticalHit = true;
                    OnCriticalHit?.Invoke(damage, context);
                    if (logSteps) RPGConsole.StepLog(damage, "critial hit");
                }
            }

            if (logSteps)
            {
                if (context.attacker != null)
                {
                    RPGConsole.PrintLog(context.attacker.characterData.CharName + " Damaging " +
                                        character.characterData.CharName);
                }
                else
                {
                    RPGConsole.PrintLog(" Damaging " + character.characterData.CharName);
                }
            }

            // The returned value has not been applied yet; Damage subtracts it from health.
            return damage;
        }

        /// <summary>
        /// Produces damage against character
        /// </summary>
        /// <param name="damage"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public float Damage(float damage, DamageContext context)
        {
            // Always logs the steps. The result is 0 when the character is dead, waiting for
            // death, or the hit was fully absorbed.
            damage = CalculateDamage(damage, context, true);
            health.Value -= damage;

            // God mode leaves health at 1 instead of letting it reach zero, so Kill is not
            // reached.
            if (character.GodMode && health.Value <= 0)
            {
                health.Value = 1;
            }

            if (health.Value <= 0)
            {
                Kill(context);
            }

            // OnDamage is raised after any Kill, so its listeners may see a character that is
            // already dead.
            character.OnDamage(damage, context);
            return damage;
        }

        /// <summary>
        /// Damage the character by tagert point.
        /// </summary>
        /// <param name="damage"></param>
        /// <param name="position"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public virtual float DamagePoint(float damage, Vector3 position, DamageContext context)
        {
            // The hit position is stored on the context first so that critical-hit particles
            // spawned during Damage can be placed there.
            context.damagePosition = position;
            float damageValue = Damage(damage, context);
            character.OnDamagePoint(damageValue, position, context);
            return damageValue;
        }

        /// <summary>
        /// Apply fall damage to controller.
        /// </summary>
        /// <param name="distance"></param>
        public virtual void FallDamage(float distance)
        {
            if (!RPGBalance.Instance.enableFallDamage)
            {
                return;
            }

            // Falls shorter than fallDamageDistance do nothing. Beyond it, damage grows linearly
            // with the extra distance plus a flat adder; for example, threshold 5, distance 12,
            // multiplier 3 and adder 2 give 7 * 3 + 2 = 23.
            if (distance < RPGBalance.Instance.fallDamageDistance)
            {
                return;
            }

            float fallDamage = (distance - RPGBalance.Instance.fallDamageDistance) *
                               RPGBalance.Instance.fallDamageMultiplier + RPGBalance.Instance.fallDamageAdder;
            fallDamage = ModifyFallDamage.RunStack(fallDamage);

            // Weaker downward gravity reduces fall damage: a gravity y of -1 or lower keeps all of
            // it, -0.5 halves it, and 0 or above removes it.
            float spAmount = Mathf.Clamp(character.GetGravity().y + 1, 0, 1);

            fallDamage = Mathf.Lerp(fallDamage, 0, spAmount);

            // The character is recorded as its own attacker, so the attacker-side hooks in
            // CalculateDamage run on this same character.
            DamageContext context = new DamageContext();
            context.attacker = character;
            DamagePoint(fallDamage, character.transform.position, context);
        }

        /// <summary>
        /// Applies critical hit damage and spawns the critical hit particles.
        /// </summary>
        /// <param name="originalDamage"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        protected virtual float CritialHit(float originalDamage, DamageContext context)
        {
            // Scales by the context's critical multiplier; for example, 30 damage with multiplier
            // 2 becomes 60 before the modifier stack.
            float damage = originalDamage * context.criticalHitDamageMultiplier;
            Debug.Log("Critical Hit");

            // Particles from the attacking item take precedence over the race default, and at most
            // one effect is spawned. It is placed at the hit position unless that is Vector3.zero
            // (then at EyeOffset) and turned toward the attacker's eyes when there is an attacker.
            if (context.attackingItem != null && context.attackingItem.itemData.critialHitParticles.Get() != null)
            {
                GameObject particleObject =
                    GameObject.Instantiate(context.attackingItem.itemData.critialHitParticles.Get());
                particleObject.transform.position = context.damagePosition != Vector3.zero
                    ? context.damagePosition
                    : character.EyeOffset;
                if (context.attacker != null)
                {
                    particleObject.transform.LookAt(context.attacker.EyePosition);
                }
            }
            else if (characterData.Race.defaultCritialHitParticles.Get() != null)
            {
                GameObject particleObject = GameObject.Instantiate(characterData.Race.defaultCritialHitParticles.Get());
                particleObject.transform.position = context.damagePosition != Vector3.zero
                    ? context.damagePosition
                    : character.EyeOffset;
                if (context.attacker != null)
                {
                    particleObject.transform.LookAt(context.attacker.EyePosition);
                }
            }


            // Critical damage modifiers receive the already multiplied value.
            return ModifyCritialHitDamage.RunStack(damage, context);
        }

        /// <summary>
        /// Processes damage out mod logic through the characters perks and weapons.
        /// </summary>
        /// <param name="damage"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public virtual float ModDamageOut(float damage, DamageContext context)
        {
            // This is the attacker-side half of the pipeline; CalculateDamage calls it on the
            // attacker's controller, not the victim's.
            damage = ModifyDamageOut.RunStack(damage, context);
            return damage;
        }

        /// <summary>
        /// Kill the character.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="force"></param>
        public virtual void Kill(DamageContext context, bool force = false)
        {
            // A dead character ignores every further Kill, even a forced one.
            if (character.Dead)
            {
                return;
            }

            if (deathWaiting && !force)
            {
                return;
            }

            // With listeners attached, the first non-forced Kill only defers the death and
            // returns. A forced Kill skips this step and clears the deferral flag.
            if (OnDeathWaiting != null && !force)
            {
                deathWaiting = true;
                OnDeathWaiting?.Invoke(context);
                return;
            }

            deathWaiting = false;

            // Dead is set before OnDeath, so code reacting to the death already sees the character
            // as dead.
            character.Dead = true;

            character.OnDeath(context);
        }

        /// <summary>
        /// Returns the maximum carry weight of the chracter, based off of starting attributes and level information.
        /// </summary>
        /// <returns></returns>
        public virtual float GetMaxCarryWeight()
        {
            // A base of 30 plus twice endurance and twice strength, using the current Value of
            // each; endurance 50 and strength 40 give 210 before modifiers.
            float weight = 30;
            weight += attributes.stats[CoreStats.endurance].Value * 2;
            weight += attributes.stats[CoreStats.strength].Value * 2;
            return ModifyCarryWeight.RunStack(weight);
        }

        /// <summary>
        /// Return the amount of AI detection that the character has given it's current state.
        /// </summary>
        /// <returns></returns>
        public float GetMovementSoundStrength()
        {
            // Returns a constant; no character state is consulted.
            return 6f;
        }

        /// <summary>
        /// Return the intensity of movement sound behaviors based off of current state.
        /// </summary>
        /// <returns></returns>
        public float GetMoveSoundIntensity()
        {
            float raceMoveSound = 1f;

            float stealthStateMult = 1f;

            // Crouching is checked first. Only while crouched does stealth skill raise
            // stealthStateMult, which enlarges the divisor below.
            if (character.IsCrouching)
            {
                raceMoveSound = RPGBalance.Instance.aiSoundMoveCrouchMult;
                stealthStateMult = 1 + RPGBalance.Instance.aiSoundMoveCrouchStealthMult *
                    skills.stats[CoreStats.stealth].Value;
            }
            else if (character.IsRunning)
            {
                raceMoveSound = RPGBalance.Instance.aiSoundMoveRunMult;
            }
            else if (character.IsSprintingAndAllowedTo)
            {
                raceMoveSound = RPGBalance.Instance.aiSoundMoveSprintMult;
            }

            float stateAIMultMovements = RPGBalance.Instance.aiSoundMoveBaseMult;
            float aiMultMovementsStealthMovement = RPGBalance.Instance.aiSoundMoveStealthMult;
            float aiMultMovementsAgilityMovement = RPGBalance.Instance.aiSoundMoveAgilityMult;

            // The divisor is clamped to [1, 1000], so low skills never amplify the sound and a
            // zero skill never divides by zero. Example: state multiplier 1, base 2, stealth term
            // 1 and agility term 3 give 2 / 4 = 0.5.
            float moveSound = ((raceMoveSound * stateAIMultMovements) /
                               Mathf.Clamp((skills.stats[CoreStats.stealth].Value * aiMultMovementsStealthMovement +
                                            (attributes.stats[CoreStats.agility].Value *
                                             aiMultMovementsAgilityMovement)) * stealthStateMult, 1, 1000));
            return ModifyMoveSoundIntensity.RunStack(moveSound);
        }


        /// <summary>
        /// Get any stealth modification the character has for stealth detection.
        /// </summary>
        /// <returns></returns>
        public float GetStealthMod()
        {
            // Stance factor: 0.5 while crouching, 2 while sprinting, and 1 while running or in any
            // other state.
            float stance = 1f;

            if (character.IsCrouching)
            {
                stance = 0.5f;
            }
            else if (character.IsRunning)
            {
                stance = 1f;
            }
            else if (character.IsSprintingAndAllowedTo)
            {
                stance = 2f;
            }

            float raceAIMult = RPGBalance.Instance.aiVisBaseMult;
            float aiMultStealth = RPGBalance.Instance.aiVisStealthMult;
            // Example: base multiplier 1, stealth 40 and multiplier 0.05 give a divisor of 2;
            // crouching then yields 0.5 / 2 = 0.25. The clamp keeps the divisor at least 1.
            float aiStealthMult = ((stance * raceAIMult) /
                                   Mathf.Clamp(
                                       (skills.stats[CoreStats.stealth].Value * aiMultStealth), 1,
                                       1000)); // Movement effect on stealth
            return ModifyStealthMod.RunStack(aiStealthMult);
        }

        #region SET STATS

        /// <summary>
        /// Directly sets a new health value unprocssed (not considered damage)
        /// </summary>
        /// <param name="newHealth"></param>
        public virtual void SetHealth(float newHealth)
        {
            // Writes straight to the pool without going through CalculateDamage, Kill or any
            // event, so health reaching zero here does not kill the character.
            health.Value = newHealth;
        }

        /// <summary>
        /// Directly adds a health value unprocssed (not considered as healing) 
        /// </summary>
        /// <param name="addition"></param>
        public virtual void AddHealth(float addition)
        {
            // Routed through SetHealth, so an override of SetHealth also applies to additions; the
            // same pattern is used for stamina, mana and breath.
            SetHealth(health.Value + addition);
        }

        /// <summary>
        /// Directly sets a new stamina value unprocssed (not considered as any stamina action specific logic).
        /// </summary>
        /// <param name="newStamina"></param>
        public virtual void SetStamina(float newStamina)
        {
            stamina.Value = newStamina;
        }

        /// <summary>
        /// Directly adds a stamina value unprocssed (not considered as any stamina action specific logic).
        /// </summary>
        /// <param name="addition"></param>
        public virtual void AddStamina(float addition)
        {
            SetStamina(stamina.Value + addition);
        }

        /// <summary>
        /// Directly sets a new mana value unprocssed (not considered as any mana action specific logic).
        /// </summary>
        /// <param name="newMana"></param>
        public virtual void SetMana(float newMana)
        {
            mana.Value = newMana;
        }

        /// <summary>
        /// Directly sets a new breath value uncassed (no considered as any breath action specific logic).
        /// </summary>
        /// <param name="newBreath"></param>
        public virtual void SetBreath(float newBreath)
        {
            breath.Value = newBreath;
        }

        /// <summary>
        /// Directly adds a mana value unprocssed (not considered as any mana action specific logic).
        /// </summary>
        /// <param name="addition"></param>
        public virtual void AddMana(float addition)
        {
            SetMana(mana.Value + addition);
        }

        /// <summary>
        /// Directly adds a breath value unprocssed (not considered as any breath action specific logic).
        /// </summary>
        /// <param name="addition"></param>
        public virtual void AddBreath(float addition)
        {
            SetBreath(breath.Value + addition);
        }

        /// <summary>
        /// Directly sets a new health percentage value unprocssed (not considered damage).
        /// </summary>
        /// <param name="percentage"></param>
        public virtual void SetHealthPerc(float percentage)
        {
            // The percentage is a fraction of the maximum: 0.5 with a maximum of 120 sets 60.
            health.Value = percentage * health.MaximumValue.Value;
        }

        /// <summary>
        /// Directly sets a new  percentage stamina value unprocssed (not considered as any stamina action specific logic).
        /// </summary>
        /// <param name="percentage"></param>
        public virtual void SetStaminaPerc(float percentage)
        {
            stamina.Value = percentage * stamina.MaximumValue.Value;
        }

        /// <summary>
        /// Directly sets a new percentage mana value unprocssed (not considered as any mana action specific logic).
        /// </summary>
        /// <param name="percentage"></param>
        public virtual void SetManaPerc(float percentage)
        {
            mana.Value = percentage * mana.MaximumValue.Value;
        }

        #endregion

        #region UPDATES STATS

        /// <summary>
        /// Logic for stamina
        /// </summary>
        /// <param name="moving"></param>
        public virtual void UpdateStamina(bool moving)
        {
            // While stamina sits at exactly 0 and the pause time has not passed since it emptied,
            // nothing changes this tick.
            if (stamina.Value == 0 && lastStaminaEmptyTime + RPGBalance.Instance.rangedStatPauseOnEmptyTime > Time.time)
            {
                return;
            }

            float staminaGrowthMult = RPGBalanceSheet.Instance.staminaGrowthMult;

            // Regeneration is a fraction of the maximum per second; for example, maximum 200 with
            // multiplier 0.05 regenerates 10 per second. Loss, by contrast, grows with level.
            float staminaGrowth = stamina.MaximumValue.Value * staminaGrowthMult * Time.deltaTime;

            float staminaLossPerLevel = RPGBalanceSheet.Instance.staminaLossPerLvl;

            float staminaLoss = (RPGBalanceSheet.Instance.staminaLossBase + level * staminaLossPerLevel) *
                                Time.deltaTime;
            // With no hand state handler, or with the item sheathed, both rates use the no-weapon
            // multipliers.
            if (character.CurrentItemHandStateHandler == null ||
                character.CurrentItemHandStateHandler.state == Animation.ItemHandStateHandler.State.Sheathed)
            {
                staminaGrowth *= +RPGBalanceSheet.Instance.staminaGrowthMultNoWeapon;
                staminaLoss *= +RPGBalanceSheet.Instance.staminaLossMultNoWeapon;
            }

            // Did the player actually run out of stamina?
            bool hasOutOfStamina = stamina.Value == 0;

            // HANDLE stamina based off of actions
            // Only the player should have this behavior
            if (character.IsSprintingAndAllowedTo && (moving || stamina.Value <= 0) &&
                this.character is PlayerCharacter)
            {
                // Only a sprinting player loses stamina, and only while moving or already at or
                // below zero; every other case, including all NPCs, regenerates.
                stamina.Value -= ModifyStaminaMoveLoss.RunStack(staminaLoss);
            }
            else
            {
                stamina.Value += ModifyStaminaRegen.RunStack(staminaGrowth);
            }

            // The empty event and pause timer fire only on the tick stamina becomes empty, because
            // the flag was captured before this tick's change. Sprinting is switched off on every
            // tick it stays empty.
            if (stamina.Value <= 0 && this.character is PlayerCharacter)
            {
                if (!hasOutOfStamina)
                {
                    TriggerOnNotEnoughStamina();
                    lastStaminaEmptyTime = Time.time;
                }


                character.IsSprinting = false;
            }
        }

        /// <summary>
        /// Logic for mana
        /// </summary>
        /// <param name="moving"></param>
        public virtual void UpdateMana(bool moving)
        {
            // Same pause as stamina, measured from lastManaEmptyTime.
            if (mana.Value == 0 && lastManaEmptyTime + RPGBalance.Instance.rangedStatPauseOnEmptyTime > Time.time)
            {
                return;
            }

            // Intelligence of 0 or below is treated as 1, so the attribute terms never drop out of
            // regeneration.
            float characterIntelligence = attributes.stats[CoreStats.intelligence].Value;

            if (characterIntelligence <= 0)
            {
                characterIntelligence = 1;
            }

            float manaGrowthAdd = RPGBalanceSheet.Instance.manaGrowthAdd;
            float manaGrowthMultAttr = RPGBalanceSheet.Instance.manaGrowthMultAttr;
            float manaGrowthAddPerAttr = RPGBalanceSheet.Instance.manaGrowthAddPerAttr;
            float manaGrowthAddPerLvl = RPGBalanceSheet.Instance.manaGrowthAddPerLvl;
            // Example: add 1, per-attribute 0.1, intelligence 30, level 5, multiplier 0.01 and per
            // level 0.2 give 1 + 3 + 5 * (0.3 + 0.2) = 6.5 per second, before manaMultiplier and
            // deltaTime.
            float manaGrowth = manaGrowthAdd + manaGrowthAddPerAttr * characterIntelligence + level *
                (characterIntelligence * manaGrowthMultAttr + manaGrowthAddPerLvl);

            manaGrowth *= character.characterData.startingAttributes.Get().manaMultiplier;

            manaGrowth *= Time.deltaTime;
            // Did the player actually run out of mana?
            bool hasOutOfMagicka = mana.Value <= 0;

            mana.Value += manaGrowth;

            if (this.character is PlayerCharacter && mana.Value <= 0 && !hasOutOfMagicka)
            {
                TriggerOnNotEnoughMana();
                lastManaEmptyTime = Time.time;
            }
        }

        /// <summary>
        /// Process the attribute for modifications.
        /// </summary>
        /// <param name="attribute"></param>
        /// <param name="mod"></param>
        /// <returns></returns>
        public string ModAttribute(string attribute, CharStatMod mod)
        {
            return attributes.stats[attribute].AddMod(mod);
        }

        /// <summary>
        /// Process the skill for modifications.
        /// </summary>
        /// <param name="skill"></param>
        /// <param name="mod"></param>
        /// <returns></returns>
        public string ModSkill(string skill, CharStatMod mod)
        {
            return skills.stats[skill].AddMod(mod);
        }
        
        /// <summary>
        /// Gets the armor ration for character based off of the corse character as well as perks they have.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public float GetArmorRating(DamageContext context)
        {
            float armorRating = 0;
            // Sums every equipped ArmorItem, passing each through ModifyArmorValue with its own
            // item and this hit's context; items that are not armor are skipped.
            foreach (EquipItem item in character.equippedItems.GetAllItems())
            {
                if (item is ArmorItem armorItem)
                {
                    armorRating += ModifyArmorValue.RunStack(armorItem.GetArmorRating(context), armorItem, context);
                }
            }

            return armorRating;
        }

        /// <summary>
        /// Basic armor rating getter for character data.
        /// </summary>
        /// <returns></returns>
        public float GetArmorRating()
        {
            float armorRating = 0;
            foreach (EquipItem item in character.equippedItems.GetAllItems())
            {
                if (item is ArmorItem armorItem)
                {
                    // Same sum, but without a real hit: it uses each item's basic rating and
                    // builds a new physical DamageContext per item.
                    armorRating += ModifyArmorValue.RunStack(armorItem.GetBasicArmorRating(), armorItem,
                        new DamageContext(character, DamageForm.physical));
                }
            }

            return armorRating;
        }

        public void AddPerk(Perk perkData)
        {
        }

        public void RemovePerk(Perk perkData)
        {
        }

        /// <summary>
        /// How suspicious the character is.
        /// </summary>
        /// <returns></returns>
        public float GetDisguiseAmount()
        {
            // Disguise starts at 0 and comes entirely from modifiers.
            return ModifyDisguise.RunStack(0);
        }

        public bool CanLockpick()
        {
            // Having at least one LockpickItem in the inventory is the only requirement.
            return character.Inventory.GetFirstItemOfType<LockpickItem>() != null;
        }

        public bool BreakLock(int lockLevel)
        {
            // The chance combines strength, level and lock level, then is compared with
            // Random.value. A chance above 1 always succeeds, and one at or below 0 never does.
            float chanceToBreake = attributes.stats[CoreStats.strength].Value * RPGBalance.Instance.lockBreakMult *
                                   Level + RPGBalance.Instance.lockBreakAdd + Level - lockLevel;
            if (UnityEngine.Random.value < chanceToBreake)
            {
                return true;
            }

            return false;
        }

        public float GetLockpickChance(int lockLevel)
        {
            float skillValue = skills.stats[CoreStats.thievery].Value;
            var balanceSheet = RPGBalanceSheet.Instance;
            // Example: lockLevelAdd 10, lock 20 and multiplier 2 give 50; skill 40 with add 20 and
            // multiplier 2 gives 100; the chance is 1 - 0.5 = 0.5, clamped to [0, 1].
            float lockLevelScaled = balanceSheet.lockLevelAdd + lockLevel * balanceSheet.lockLevelMultiplier;
            lockLevelScaled /= balanceSheet.lockPickSkillAdd + skillValue * balanceSheet.lockPickSkillMult;
            return Mathf.Clamp(1.0f - lockLevelScaled, 0.0f, 1.0f);
        }

        public bool LockpickLock(int lockLevel)
        {
            if (!CanLockpick())
            {
                return false;
            }

            float chance = GetLockpickChance(lockLevel);
            if (UnityEngine.Random.value < chance)
            {
                return true;
            }

            // Each failed attempt consumes one lockpick; a success consumes none.
            character.Inventory.RemoveItem(character.Inventory.GetFirstItemOfType<LockpickItem>(), 1, true, true);
            return false;
        }


        /// <summary>
        /// Add the a listing of experience and check to see if the character has increased in level based off of the amount of experience points added.
        /// </summary>
        /// <param name="experiencePoints"></param>
        /// <returns></returns>
        public bool AddExperiencePoints(int experiencePoints)
        {
            // Gains pass through ModifyExperienceGain and round up, so 10.2 becomes 11. The
            // requirement is taken at Level plus pending level-ups, and at most one LevelUp runs
            // per call, even if enough experience for several was added; the result is true even
            // when LevelUp itself returns early.
            this.experiencePoints += Mathf.CeilToInt(ModifyExperienceGain.RunStack(experiencePoints));
            var xpRequirement =
                (int)RPGBalance.Instance.characterXPRequirement.Evaluate((Level + savedLevelUps));

            Debug.Log("EXP Required: " + xpRequirement);
            if (this.experiencePoints >= xpRequirement)
            {
                LevelUp();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Add the a listing of experience and check to see if the character has increased in level based off of the amount of experience points added.
        /// </summary>
        /// <param name="experiencePoints"></param>
        /// <returns></returns>
        public bool SetExperiencePoints(int experiencePoints)
        {
            // Replaces the total instead of adding to it and skips ModifyExperienceGain; the
            // level-up check is the same as in AddExperiencePoints.
            this.experiencePoints = experiencePoints;

            var xpRequirement =
                (int)RPGBalance.Instance.characterXPRequirement.Evaluate((Level + savedLevelUps));

            Debug.Log("EXP Required: " + xpRequirement);
            if (this.experiencePoints >= xpRequirement)
            {
                LevelUp();
                return true;
            }

            return false;
        }


        /// <summary>
        /// Triggered when a character is detected to die.
        /// </summary>
        /// <param name="context"></param>
        void OnKillCharacter(DamageContext context)
        {
            if (context.victim == null)
            {
                return;
            }

            // Player victims, and victims whose relationships overrider spawned the player, award
            // no experience.
            var spawnController = context.victim.Relationships.Overrider;
            if (context.victim is PlayerCharacter || spawnController?.SpawnedCharacter is PlayerCharacter)
            {
                return;
            }

            // Example: base 10, multiplier 5, victim level 4 and experience multiplier 1.5 give
            // (10 + 20) * 1.5 = 45. The rounded amount goes to PlayerCharacter.instance, not to
            // this controller, and the same value is sent in the XP message.
            float experience = (RPGBalance.Instance.killXpPerLevelBase +
                                RPGBalance.Instance.killXpPerLevelMultiplier *
                                context.victim.Stats.Level) * context.victim.characterData.experienceMultiplier.Get();

            PlayerCharacter.instance.Stats.AddExperiencePoints(Mathf.RoundToInt(experience));
            MessagingSystem.SendLegacyMessage(new Garrato.UI.ShowXPGivenMessage()
            {
                xp = Mathf.RoundToInt(experience)
            });
        }

        public float GetXPPercentage()
        {
            // Uses the requirement at Level without pending level-ups. A requirement of 0 yields
            // infinity or NaN rather than an exception.
            return (float)experiencePoints / (float)XPRequirement;
        }

        /// <summary>
        /// Logic for character leveling up, either recording this level for later or increasing the rate stat and recalculating these stats.
        /// </summary>
        public void LevelUp()
        {
            if (!enabledLevelUp)
            {
                return;
            }

            // The cap counts pending level-ups, so no more are saved once Level plus savedLevelUps
            // reaches levelCap.
            if (Level + savedLevelUps >= RPGBalance.Instance.levelCap)
            {
                return;
            }

            // Example: a requirement of 100 at the effective level with 130 experience leaves 30
            // experience and one saved level-up. Level itself only changes in SavedLevelUp.
            float XPRequirementPlayer = RPGBalance.Instance.characterXPRequirement.Evaluate(Level + savedLevelUps);
            experiencePoints -= (int)XPRequirementPlayer;
            savedLevelUps++;
            if (this.character is PlayerCharacter)
            {
                // Only a player's level-ups are reported, and the reported level includes the
                // pending ones.
                AnalyticsUtil.SubmitDesignEvent("LevelUp", Level + savedLevelUps);
                MessagingSystem.SendLegacyMessage(new Garrato.UI.LevelUpMessage() { level = Level + savedLevelUps });
            }
        }

        /// <summary>
        /// Apply the indicated level up.
        /// </summary>
        public void SavedLevelUp()
        {
            // Moves one pending level-up into Level; the setter caps the result at levelCap.
            savedLevelUps--;
            Level = Level + 1; ;
            // Only breath is cleared, so breath refills to its new maximum while health, stamina
            // and mana keep their current values.
            breath = null;
            CalculateRangeStats(this.character is PlayerCharacter);

            // Listeners receive the new level after the pools are recalculated.
            OnLevelUp?.Invoke(Level);
        }

        /// <summary>
        /// Logic for breath impact.
        /// </summary>
        public void UpdateBreath()
        {
            // Out of the water, breath snaps back to full at once; fully underwater, it drains at
            // a fixed rate per second.
            if (character.IsFullyUnderwater)
            {
                breath.Value -= RPGBalanceSheet.Instance.breathReductionPerSecond * Time.deltaTime;
            }
            else
            {
                breath.Value = breath.MaximumValue.Value;
            }

            // At zero breath, damage is dealt on every tick, scaled by deltaTime. It is effect
            // damage, so the critical-hit step is skipped.
            if (breath.Value <= 0)
            {
                Damage(RPGBalanceSheet.Instance.breathDamagePerSecond * Time.deltaTime,
                    new DamageContext(character, DamageForm.effect));
            }
        }

        /// <summary>
        /// Gets the attack speed of character.
        /// </summary>
        /// <returns></returns>
        public float GetAttackSpeed(float value)
        {
            return ModifyAttackSpeed.RunStack(value);
        }

        /// <summary>
        /// Gets action based movement speed. (e.g. ,running, sprinting, walking, etc)
        /// </summary>
        /// <returns></returns>
        public float GetMovementSpeed(bool forward)
        {
            // A stunned character gets 0 before any modifier or speedBoost is applied.
            if (character.IsStunned)
            {
                return 0;
            }

            float characterMovementSpeed = 0;
            var currentHandState = character.CurrentItemHandStateHandler;
            Animation.ItemHandStateHandler.State currentState = currentHandState != null
                ? currentHandState.state
                : Animation.ItemHandStateHandler.State.Sheathed;
            // Priority order: crouch, then sprint (only with stamina above 0 and moving forward),
            // then run, otherwise walk.
            if (character.IsCrouching)
            {
                characterMovementSpeed = GetSneakSpeed();
            }
            else if (character.IsSprintingAndAllowedTo && stamina.Value > 0f && forward)
            {
                characterMovementSpeed = GetSprintSpeed();
            }
            else if (character.IsRunning)
            {
                characterMovementSpeed = GetRunSpeed();
            }
            else
            {
                characterMovementSpeed = GetWalkSpeed();
            }


            return characterMovementSpeed * speedBoost;
        }

        /// <summary>
        /// Get the raw speed of the character.
        /// </summary>
        /// <returns></returns>
        public float GetBaseSpeed()
        {
            float agilityStat = attributes.stats[CoreStats.agility].Value;
            float rpgPow = RPGBalance.Instance.charSpeedPow;
            float rpgMult = RPGBalance.Instance.charSpeedMult;
            float rpgAlt = RPGBalance.Instance.charSpeedMultAlt;
            float rpgAdd = RPGBalance.Instance.charSpeedAdd;
            float speedMult = characterData.startingAttributes.Get().speedMultiploer;
            if (!(this.character is PlayerCharacter) && !character.characterData.isHumanoid.Get())
            {
                // Non-player characters that are not humanoid get an extra balance multiplier.
                speedMult *= RPGBalance.Instance.npcSpeedMult;
            }

            // Agility 0 returns 0 without running the base speed modifiers.
            if (agilityStat == 0)
            {
                return 0;
            }

            // Example: add 1, agility 49, power 0.5, multiplier 0.2 and alt 0.01 give 1 + 7 * 0.2
            // + 0.49 = 2.89, times speedMult, before ModifyBaseSpeed.
            float speed = (rpgAdd + Mathf.Pow(agilityStat, rpgPow) * rpgMult + agilityStat * rpgAlt) *
                          speedMult;

            return ModifyBaseSpeed.RunStack(speed);
        }

        /// <summary>
        /// Get the walk speed of the character.
        /// </summary>
        /// <returns></returns>
        public float GetWalkSpeed()
        {
            // Each state speed scales the modified base speed and then runs its own stack, so base
            // speed modifiers affect walking, crouching, running and sprinting alike.
            return ModifyWalkSpeed.RunStack(GetBaseSpeed() * RPGBalance.Instance.walkSpeedMultiplier);
        }

        /// <summary>
        /// Get the sneak speed of the character.
        /// </summary>
        /// <returns></returns>
        public float GetSneakSpeed()
        {
            return ModifyCrouchSpeed.RunStack(GetBaseSpeed() * RPGBalance.Instance.crouchSpeedMultiplier);
        }

        /// <summary>
        /// Get tge run speed of the character.
        /// </summary>
        /// <returns></returns>
        public float GetRunSpeed()
        {
            return ModifyRunSpeed.RunStack(GetBaseSpeed() * RPGBalance.Instance.runSpeedMultiplier);
        }

        /// <summary>
        /// Get the sprint speed of the character.
        /// </summary>
        /// <returns></returns>
        public float GetSprintSpeed()
        {
            return ModifySprintSpeed.RunStack(GetBaseSpeed() * RPGBalance.Instance.sprintSpeedMultiplier);
        }

        /// <summary>
        /// Gets the jump speed of the character.
        /// </summary>
        /// <returns></returns>
        public float GetBaseJumpSpeed()
        {
            float jumpBase = RPGBalance.Instance.jumpBase;
            float jumpMult = RPGBalance.Instance.jumpMult;

            // Unmodified base value; GetJumpSpeed applies the jump modifiers on top.
            return (jumpBase + attributes.stats[CoreStats.agility].Value * jumpMult);
        }


        /// <summary>
        /// Get the jump speed from the character.
        /// </summary>
        /// <returns></returns>
        public float GetJumpSpeed()
        {
            return ModifyJumpSpeed.RunStack(GetBaseJumpSpeed());
        }

        /// <summary>
        /// Flag set for when player jumps.
        /// </summary>
        public void OnJump()
        {
            // Applied through AddStamina, so overrides of AddStamina or SetStamina apply. Example:
            // base 10, per level 0.5 and level 4 give -10 + 2 = -8 stamina.
            AddStamina(-RPGBalanceSheet.Instance.staminaJumpCostBase +
                       ((float)Level) * RPGBalanceSheet.Instance.staminaJumpCostPerLvl);
        }

        /// <summary>
        /// Gets the maximum jump speed whil on a body of water.
        /// </summary>
        /// <returns></returns>
        public float GetWaterJumpSpeed()
        {
            // A fixed balance value; attributes and modifiers are not involved.
            return RPGBalance.Instance.waterJumpSpeed;
        }

        public void TriggerOnNotEnoughMana()
        {
            // Does nothing when no listener is attached.
            OnNotEnoughManaEvent?.Invoke();
        }

        public void TriggerOnNotEnoughStamina()
        {
            OnNotEnoughStaminaEvent?.Invoke();
        }

        #endregion
    }
}
