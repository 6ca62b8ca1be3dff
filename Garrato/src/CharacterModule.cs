/*
 * Holds a creatable asset of per-character settings, each wrapped in a Parameter or
 * SmartListParameter: behaviour graphs, a hero value with its override flag, idle, override and
 * background AI packages, background actions, factions, item lists and extra counted items. The
 * class defines no logic and is pure configuration data.
 */
using Garrato.AI;
using Garrato.Item;
using Garrato.Nodes;
using Sirenix.Serialization;
using System;
using UnityEngine;

namespace Garrato
{
    [CreateAssetMenu(menuName = "Garrato/Character/Character Module")]
    [Serializable]
    /// <summary>
    /// Character module to allow robust customization of character info
    /// </summary>
    public class CharacterModule : ParameterizedObject
    {
        /// <summary>
        /// Each list parameter carries OdinSerialize so that the Odin serializer saves it. A new
        /// list field added here needs the same attribute to be stored the same way.
        /// </summary>
        [OdinSerialize]
        public SmartListParameter<CharacterGraphContainer> characterGraphs = new SmartListParameter<CharacterGraphContainer>();
        public Parameter<bool> overrideHero = new Parameter<bool>();
        public Parameter<float> hero = new Parameter<float>();
        [OdinSerialize]
        public SmartListParameter<Garrato.AI.PackageAssetContainer> idlePackages = new SmartListParameter<Garrato.AI.PackageAssetContainer>();
        [OdinSerialize]
        public SmartListParameter<Garrato.AI.PackageAssetContainer> overridePackages = new SmartListParameter<Garrato.AI.PackageAssetContainer>();
        [OdinSerialize]
        public SmartListParameter<Garrato.AI.PackageAssetContainer> backgroundPackages = new SmartListParameter<Garrato.AI.PackageAssetContainer>();
        [OdinSerialize]
        public SmartListParameter<CharacterAction> backgroundActions = new SmartListParameter<CharacterAction>();
        [OdinSerialize]
        public SmartListParameter<Faction> factions = new SmartListParameter<Faction>();
        [OdinSerialize]
        public SmartListParameter<ItemListAsset> itemLists = new SmartListParameter<ItemListAsset>();
        [OdinSerialize]
        public SmartListParameter<CountedItemData> additionalItems = new SmartListParameter<CountedItemData>();
    }
}
