/*
 * Armor equipment that rolls a defence value once when a new item state is created, keeps it in
 * the saved stats dictionary, and turns it into armor ratings scaled by the wearer's skill and a
 * minimum-skill penalty. Its stat type decides which id is reported as the attribute or the skill,
 * and both the rating and the equip check read the owning Character. Equipping and unequipping
 * mirror each other: each schedules a clothing refresh, adds or removes the data's voice filters,
 * and registers or unregisters the two feet modifiers, so the two paths must be kept in step.
 */
using Garrato.Animation;
using Garrato.Audio;
using Garrato.Avatar;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Item
{
    /// <summary>
    /// Armor item. Requires a clothing asset from avatar config
    /// </summary>
    [Serializable]
    public class ArmorItem : EquipItem, IAvatarClothingItem
    {
        /// <summary>
        /// Casts the shared m_itemData, so the stored data must be an ArmorItemData or the getter
        /// throws an InvalidCastException.
        /// </summary>
        [SerializeField]
        public new ArmorItemData itemData {
            get { return (ArmorItemData)m_itemData; }
            set { m_itemData = value; }
        }

        /// <summary>
        /// Reports the stat type's id only when that type is an attribute; with no stat type, or
        /// with a skill type, it falls back to endurance.
        /// </summary>
        public override string ItemAttributeId {
            get {
                var statType = itemData.statType.Get();

                if (!statType || !statType.isAttribute) { return CoreStats.endurance; }

                return statType.id;
            }
        }

        /// <summary>
        /// Complement of ItemAttributeId: yields the stat type's id only when it is a skill, and
        /// null otherwise.
        /// </summary>
        public override string ItemStatId {
            get {
                var statType = itemData.statType.Get();

                if (!statType || statType.isAttribute) { return null; }

                return statType.id;
            }
        }

        private float defenceStat;

        ClothingAsset IAvatarClothingItem.GetClothingAsset()
        {
            return itemData.clothingAsset.Get();
        }

        /// <summary>
        /// Rolls a float between the data's min and max armor rating and rounds it, so min 10 and
        /// max 14 with a roll of 12.6 gives 13.
        /// </summary>
        public override void CalculateStats()
        {
            defenceStat = Mathf.Round(UnityEngine.Random.Range(itemData.armorRatingMin.Get(), itemData.armorRatingMax.Get()));
        }

        public override (string, int) GetMinimumStat()
        {
            var stat = itemData.statType.Get();
            var minimum = itemData.minimumSkill.Get();

            if (!stat) { return (null, 0); }

            return (stat.id, minimum);
        }

        /// <summary>
        /// Rolls defence only on the new-item path; ItemData.CreateItemInstance calls LoadState
        /// instead when it has a saved state, so a loaded item keeps its stored defence.
        /// </summary>
        public override void CreateState()
        {
            base.CreateState();
            CalculateStats();
        }

        /// <summary>
        /// When the base class saves nothing, a fresh EquipItemState is built carrying only the
        /// stolen flag, so the defence value can still be stored under the "defenceStat" key.
        /// </summary>
        public override ItemState SaveState()
        {
            var res = base.SaveState();

            if (res == null)
            {
                res = new EquipItemState();
                res.isStolen = isStolen;
            }

            (res as EquipItemState).stats["defenceStat"] = defenceStat;

            return res;
        }

        /// <summary>
        /// Assumes the state is an EquipItemState; if the key is absent, defenceStat keeps whatever
        /// value it already had.
        /// </summary>
        public override void LoadState(ItemState state)
        {
            base.LoadState(state);
            var equipState = state as EquipItemState;

            if (equipState.stats.ContainsKey("defenceStat"))
            {
                defenceStat = equipState.stats["defenceStat"];
            }
        }

        public override string GetTooltipItemType()
        {
            return itemData.statType.Get()?.statName;
        }

        /// <summary>
        /// Defence without skill scaling: a wearer under the minimum skill gets the balance-sheet
        /// multiplier, so defence 20 with a multiplier of 0.5 gives 10.
        /// </summary>
        public float GetBasicArmorRating()
        {
            return defenceStat * (PassesMinimumStat(Character) ? 1 : RPGBalanceSheet.Instance.armorRatingMinimumSkillMultiplier);
        }

        /// <summary>
        /// Refuses only when matching is required and the clothing asset has no variant for the
        /// wearer's body type; a missing clothing asset skips the check.
        /// </summary>
        public override bool CanEquip()
        {
            if (
                itemData.onlyEquipIfMatchesAvatar.Get()
                && itemData.clothingAsset.Get() != null
                && itemData.clothingAsset.Get().GetClothingAssetType(Character.avatar.bodySkin.bodyType) == null
            )
            {
                return false;
            }

            return base.CanEquip();
        }

        public float GetArmorRating(DamageContext context)
        {
            float skill = 0;
            // Skill stays 0 when there is no stat type or when the character's skills lack that
            // id, as happens when the stat type is an attribute.
            if (itemData.statType.Get() != null && Character.Stats.skills.stats.ContainsKey(itemData.statType.Get().id))
            {
                skill = Character.Stats.skills.stats[itemData.statType.Get().id].Value;
            }

            var skillToUse = RPGBalanceSheet.Instance.armorRatingSkillAdd + skill * RPGBalanceSheet.Instance.armorRatingSkillMult;
            var penalty = PassesMinimumStat(Character) ? 1
                : RPGBalanceSheet.Instance.armorRatingMinimumSkillMultiplier;
            // For example, defence 20, skill 30, skill add 1 and skill mult 0.01 give 1.3; with no
            // penalty and an overall multiplier of 1 the rating is 26.
            return defenceStat * skillToUse * penalty * RPGBalanceSheet.Instance.armorRatingMultiplier;
        }

        public override List<ItemStatInfo> GetItemStatInfos()
        {
            var infos = base.GetItemStatInfos();

            // Compares items by basic rating, so the tooltip leaves out the wearer's skill
            // scaling.
            var info = ItemStatInfo.GetComparisonTooltip<ArmorItem>(this, it => it.GetBasicArmorRating(), "Defense", "");
            info.isLargeText = true;
            infos.Add(info);

            return infos;
        }

        public override void OnEquip(bool mute)
        {
            base.OnEquip(mute);
            Character.avatar.ScheduleRefreshClothing();
            foreach (var item in itemData.attachVoiceFilters.Get())
            {
                if (item != null)
                {
                    Character.Voice.voiceFilters.Add(item);
                }
            }

            Character.avatar.FeetOffGroundModifier.RegisterMod(FeetOffGroundModifier);
            Character.avatar.FeetRotationModifier.RegisterMod(FeetRotationModifier);
        }

        public override void OnUnEquip(bool mute)
        {
            base.OnUnEquip(mute);

            // The base unequip runs before this check, so only the avatar, voice and feet cleanup
            // is skipped when no character owns the item.
            if (Character == null) { return; }

            Character.avatar.ScheduleRefreshClothing();
            foreach (var item in itemData.attachVoiceFilters.Get())
            {
                if (item != null)
                {
                    Character.Voice.voiceFilters.Remove(item);
                }
            }

            Character.avatar.FeetOffGroundModifier.UnregisterMod(FeetOffGroundModifier);
            Character.avatar.FeetRotationModifier.UnregisterMod(FeetRotationModifier);
        }

        public override float GetEquipValue()
        {
            return defenceStat;
        }

        public override bool RequireArmorRefresh()
        {
            return true;
        }

        public override EnchantmentState AddEnchantment(EnchantmentData enchantment, float level, bool hidden = false, bool noSave = false)
        {
            // Clothing is refreshed only when the enchantment was actually added and the item is
            // being worn.
            var result = base.AddEnchantment(enchantment, level, hidden, noSave);

            if (result != null)
            {
                if (equipped)
                {
                    Character?.avatar?.ScheduleRefreshClothing();
                }
            }

            return result;
        }

        public override bool RemoveEnchantment(EnchantmentData enchantment)
        {
            // The refresh here depends only on the removal succeeding, with null-conditionals
            // covering a missing character or avatar.
            if (base.RemoveEnchantment(enchantment))
            {
                Character?.avatar?.ScheduleRefreshClothing();
                return true;
            }

            return false;
        }

        public override GameObject SpawnCollectMesh(Transform parent, bool isInventory)
        {
            // A configured pickup prefab wins; only without one is a mesh built from the clothing
            // asset.
            if (itemData.GetPickupPrefab() != null) { return base.SpawnCollectMesh(parent, isInventory); }

            var result = new GameObject();

            // Without a clothing asset the caller gets an empty GameObject rather than null.
            if (itemData.clothingAsset.Get() == null) { return result; }

            if (parent != null)
            {
                result.transform.parent = parent;
            }

            var filter = result.AddComponent<MeshFilter>();
            var renderer = result.AddComponent<MeshRenderer>();

            // Takes the first asset type, its first body type and the first slot of its first
            // mesh, so those lists must be non-empty or the indexing throws.
            var bodyType = itemData.clothingAsset.Get().clothingAssetTypes[0].bodyTypes[0];
            var clothingSlotId = itemData.clothingAsset.Get().clothingAssetTypes[0].clothingMeshes[0].GetClothingSlots()[0].id;
            var clothingMesh = itemData.clothingAsset.Get().GetClothingMesh(bodyType, clothingSlotId);

            filter.sharedMesh = clothingMesh.mesh;
            renderer.sharedMaterial = clothingMesh.material;
            result.transform.localScale = new Vector3(1f, 1f, 1f);

            if (result != null && ShowEnchantmentVisual())
            {
                var visual = result.AddComponent<EnchantedItemVisual>();
                visual.SetEnchantedColor(GetEnchantmentColor());
            }

            return result;
        }

        /// <summary>
        /// Adds the data's offset to the value passed in, so several registered modifiers add up.
        /// </summary>
        private float FeetOffGroundModifier(float currentValue)
        {
            return itemData.feetOffGroundModifier.Value + currentValue;
        }

        private float FeetRotationModifier(float currentValue)
        {
            return itemData.feetRotationModifier.Value + currentValue;
        }
    }
}
