/*
 * Defines the data asset that describes a kind of character, plus the small types it uses. Most
 * settings are wrapped in Parameter or SmartListParameter fields, which are read through Get and
 * written through Set. Race is resolved at read time from either a race list asset or a single
 * race. In play mode, an empty display name is filled on first read with a name generated from
 * that race. GenerateItemList merges the asset's and its modules' item lists for a level and can
 * pass them through a per-instance outfit; CharacterInstanceData carries that outfit and the looks
 * for one spawned character.
 */
using NodeCanvas.BehaviourTrees;
using NodeCanvas.DialogueTrees;
using NodeCanvas.Framework;
using NodeCanvas.StateMachines;
using Sirenix.Serialization;
using System;
using System.Collections.Generic;
using Garrato.AI;
using Garrato.Avatar;
using Garrato.Item;
using Garrato.Nodes;
using UnityEngine;

namespace Garrato
{
    [Serializable]
    public class CharacterRandomNameParameter : Parameter<CharacterRandomName>
    {
        /// <summary>
        /// Only the name string is saved, so LoadState has to rebuild the CharacterRandomName from
        /// that string alone.
        /// </summary>
        public override object SaveState()
        {
            return value.name;
        }

        /// <summary>
        /// Reuses the existing name object when there is one and only replaces its name; either way
        /// the parameter is marked as set.
        /// </summary>
        public override void LoadState(object state)
        {
            if(value == null)
            {
                value = new CharacterRandomName((string)state);
            }
            else
            {
                value.name = (string)state;
            }
            isSet = true;
        }
    }

    [Serializable]
    public class CharacterOverrideValues
    {
        public CharacterLooks.Gender gender;
        public CharacterLooks.CharacterAge age;
    }
    [Serializable]
    public class DamageTypeResistance
    {
        public DamageType damageType;
        public float damageResistance;
    }

    [Serializable, CreateAssetMenu(menuName = "Garrato/Character/CharacterData")]
    public class CharacterData : ParameterizedObject
    {
        /// <summary>
        /// When enableComplexRace is true and the complex list asset yields a race for this data,
        /// that race wins. Otherwise the simple race is returned, and it may be null.
        /// </summary>
        public CharacterRace Race
        {
            get
            {
                // Get the local race
                if (enableComplexRace.Get())
                {
                    CharacterRace local = complexRace.Get()?.GetRace(this);
                    if (local != null)
                        return local;
                }

                // Return the simple race
                return simpleRace.Get();
            }
        }

        public CharacterDataRaceListAsset ComplexRace => complexRace.Get();

        /// <summary>
        /// Turns the complex path off first, so the Race getter falls through to the race set here.
        /// </summary>
        public void ForceOverrideRace(CharacterRace race)
        {
            enableComplexRace.Set(false);
            simpleRace.Set(race);
        }

        [SerializeField] private CharacterRandomNameParameter charName = new CharacterRandomNameParameter();
        public string CharName 
        { 
            // Recreates the parameter if deserialization left it null. Outside play mode the
            // stored name is returned unchanged, so editor reads never trigger generation.
            get
            {
                if(charName == null)
                {
                    charName = new CharacterRandomNameParameter();
                }
                // An empty stored name in play mode is replaced by a name generated for the
                // current Race, and that name is stored, so later reads return it. When the
                // parameter holds no value, the comparison is false and the fallback text is
                // returned.
                if (Application.isPlaying && charName.Get()?.name == "")
                {
                    charName.Set(new CharacterRandomName(Race, true));
                }
                return charName?.Get()?.name ?? "Missing Name";
            }
            set { charName.Set(new CharacterRandomName(value)); }
        }
        /// <summary>
        /// Takes the text before the first space: "Red Fox" gives "Red", the fallback "Missing
        /// Name" gives "Missing", and a name without spaces is returned whole.
        /// </summary>
        public string FirstCharName => CharName.Split(' ')[0];
        public Parameter<bool> enableComplexRace = new Parameter<bool>();
        [SerializeField] public Parameter<CharacterLooks.CharacterAge> age = new Parameter<CharacterLooks.CharacterAge>();
        [SerializeField] public Parameter<CharacterLooks.Gender> gender = new Parameter<CharacterLooks.Gender>();
        [SerializeField] private Parameter<CharacterRace> simpleRace = new Parameter<CharacterRace>();
        [SerializeField] private Parameter<CharacterDataRaceListAsset> complexRace = new Parameter<CharacterDataRaceListAsset>();

        [OdinSerialize] public SmartListParameter<CharacterModule> modules = new SmartListParameter<CharacterModule>();
        [OdinSerialize] public SmartListParameter<TraitType> traits = new SmartListParameter<TraitType>();
        public Parameter<bool> canBePickpocketed = new Parameter<bool>();
        public Parameter<LevelValue> startingLevel = new Parameter<LevelValue>();
        public Parameter<CharAttributeDataList> startingAttributes = new Parameter<CharAttributeDataList>();
        public Parameter<CharMajorSkillsDataList> majorSkills = new Parameter<CharMajorSkillsDataList>();
        [OdinSerialize] public SmartListParameter<DamageTypeResistance> damageTypeResistances = new SmartListParameter<DamageTypeResistance>();
        public Parameter<LeveledCountAsset> startingMoney = new Parameter<LeveledCountAsset>();
        /// <summary>
        /// Defaults to 1, so experience is unscaled unless set.
        /// </summary>
        public Parameter<float> experienceMultiplier = new Parameter<float>(1.0f);
        [OdinSerialize] public SmartListParameter<Faction> startingFactions = new SmartListParameter<Faction>();
        [OdinSerialize] public SmartListParameter<CountedItemListAsset> itemLists = new SmartListParameter<CountedItemListAsset>();
        [OdinSerialize] public SmartListParameter<CountedItemData> additionalItems = new SmartListParameter<CountedItemData>();
        public Parameter<HandItemData> fistItem = new Parameter<HandItemData>();
        public Parameter<List<Perk>> perks = new Parameter<List<Perk>>();
        [OdinSerialize] public SmartListParameter<CharacterAbility> abilities = new SmartListParameter<CharacterAbility>();
        [OdinSerialize] public SmartListParameter<LeveledStatusEffect> statusEffects = new SmartListParameter<LeveledStatusEffect>();
        public Parameter<float> hero = new Parameter<float>(0.5f); // 0-1
        [OdinSerialize] public SmartListParameter<CharacterGraphContainer> characterGraphs = new SmartListParameter<CharacterGraphContainer>();
        [OdinSerialize] public SmartListParameter<CharacterAttackContainer> attacks = new SmartListParameter<CharacterAttackContainer>();
        public Parameter<AIState> dialogState = new Parameter<AIState>();
        public Parameter<AIStateGraph> stateGraph = new Parameter<AIStateGraph>();
        [OdinSerialize] public SmartListParameter<PackageAssetContainer> idlePackages = new SmartListParameter<PackageAssetContainer>();
        [OdinSerialize] public SmartListParameter<PackageAssetContainer> backgroundPackages = new SmartListParameter<PackageAssetContainer>();
        [OdinSerialize] public SmartListParameter<PackageAssetContainer> overridePackages = new SmartListParameter<PackageAssetContainer>();
        [OdinSerialize] public SmartListParameter<CharacterAction> backgroundActions = new SmartListParameter<CharacterAction>();
        [OdinSerialize] public Parameter<float> idleRadius = new Parameter<float>(12.0f);
        [Tooltip("Whether the character can hold weapons")]
        public Parameter<bool> isHumanoid = new Parameter<bool>();

        public Parameter<List<MerchantCategory>> merchantCategories = new Parameter<List<MerchantCategory>>();
        [OdinSerialize] public SmartListParameter<CountedItemListAsset> merchantItemLists = new SmartListParameter<CountedItemListAsset>();
        [OdinSerialize] public SmartListParameter<CountedItemData> merchantAdditionalItems = new SmartListParameter<CountedItemData>();
        public Parameter<LeveledCountAsset> merchantGold = new Parameter<LeveledCountAsset>();
        public Parameter<List<StatType>> trainingStats = new Parameter<List<StatType>>();

 
        

        /// <summary>
        /// Items from itemLists are resolved at the given level, then additionalItems are appended,
        /// then each module adds its own resolved lists and additional items, in module order.
        /// Entries are only concatenated, so the same item can appear more than once. The outfit
        /// step runs only when instance data with an outfit is passed and applyOutfit is true; its
        /// result replaces the whole list.
        /// </summary>
        public CountedItemDataList GenerateItemList(int level, CharacterInstanceData instanceData = null, bool applyOutfit = true)
        {
            var returnVal = ItemListAsset.GetItems(itemLists.Get(), new ItemListRequester(level));

            returnVal.list.AddRange(additionalItems.Get());

            foreach (var module in modules.Get())
            {
                returnVal.list.AddRange(ItemListAsset.GetItems(module.itemLists.Get(), new ItemListRequester(level)).list);
                returnVal.list.AddRange(module.additionalItems.Get());
            }

            if (instanceData != null && instanceData.outfit != null && applyOutfit)
            {
                returnVal = instanceData.outfit.ApplyOutfit(returnVal);
            }

            return returnVal;
        }


        /// <summary>
        /// Race is the only requirement checked; an asset whose race resolves to null through both
        /// paths is invalid.
        /// </summary>
        public bool IsValid()
        {
            if (Race == null)
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Per-spawn state, kept apart from the shared CharacterData asset.
    /// </summary>
    [Serializable]
    public class CharacterInstanceData
    {
        public CharacterOutfit outfit = new CharacterOutfit();
        public CharacterLooks looks = new CharacterLooks();
        /// <summary>
        /// Builds a new instance whose outfit and looks come from their own Copy and CopyData
        /// methods, instead of sharing this instance's references.
        /// </summary>
        public CharacterInstanceData Copy()
        {
            CharacterInstanceData copyCID = new CharacterInstanceData();
            copyCID.outfit = this.outfit.Copy();
            copyCID.looks = this.looks.CopyData();
            return copyCID;
        }
    }

    /// <summary>
    /// One entry of an item roll: which item, an inclusive amount range, a chance and an equip
    /// flag.
    /// </summary>
    [Serializable]
    public class CharacterDataItem
    {
        public ItemData itemData;
        public int amountMin = 1;
        public int amountMax = 1;
        [Range(0.0f, 1.0f)]
        public float prob = 1.0f;
        public bool equip = false;
        public int GetAmount()
        {
            // Random.Range(0, 1000) yields 0 to 999, and the roll fails when it exceeds prob times
            // 1000. So prob 1 never fails, and prob 0.5 fails on rolls 501 to 999.
            if (UnityEngine.Random.Range(0, 1000) > prob * 1000)
            {
                return 0;
            }
            // The integer Random.Range excludes its upper bound, so one past amountMax lets
            // amountMax itself be rolled.
            return UnityEngine.Random.Range(amountMin, amountMax + 1);
        }
    }
}
