/*
 * Asset data for a consumable item that names ConsumableItem as its runtime type. It holds its
 * cost multiplier, quickslot cooldown, the leveled status effects it carries and the sounds played
 * when it is consumed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Item
{
    [CreateAssetMenu(menuName = "Garrato/Item/Consumable")]
    public class ConsumableItemData : ItemData
    {
        public Parameter<float> costMultiplier = new Parameter<float>();
        public Parameter<float> quickslotCooldownTime = new Parameter<float>();
        public Parameter<LeveledStatusEffect[]> statusEffects = new Parameter<LeveledStatusEffect[]>();
        public Parameter<List<RaltadexAudioClip>> onConsumeSounds = new Parameter<List<RaltadexAudioClip>>();

        public override System.Type GetItemType()
        {
            return typeof(ConsumableItem);
        }
    }
}
