/*
 * Runtime item for potions that are either drunk or thrown, switched by the data's
 * isDrinkingPotion flag. Drinking applies the data's status effects to the holder, drops the
 * optional leftover item with a physics push, and removes one unit from the inventory. Throwing
 * relies on the base throwing item; when the projectile lands, it applies the effects to
 * characters in range and spawns effect particles. The same status-effect list also drives the
 * quickslot colour, the displayed name, tooltips, hover previews, money value and AI scoring.
 * Effect levels are scaled by the user's alchemy skill and agility through GetPotionLevel, except
 * when an NPC holds the potion.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Item
{
    public class ThrowingPotion : ThrowingItem, UI.IQuickslotColored, IHoverItem, UI.IStatusEffectTooltipItem
    {
        public ThrowingPotionData itemData => (ThrowingPotionData)m_itemData;

        /// <summary>
        /// Reused buffer for the non-allocating area query on impact, sized to the game's maximum
        /// character count. Only the first entries, up to the count the query returns, are read.
        /// </summary>
        private CharacterBase[] characterBuffer = new CharacterBase[GarratoGame.maxCharacters];

        public override float GetTotalQuickUseCooldownDuration()
        {
            // Only drinking potions have a quickslot cooldown; thrown ones report 0.
            if(itemData.isDrinkingPotion.Get())
                return itemData.quickslotCooldownTime.Get();
            else
                return 0;
        }

        public override bool TriggerQuickUse(Action onComplete)
        {
            if (itemData.isDrinkingPotion.Get())//if this is a drinking potion
            {
                // Drinking finishes at once, so onComplete runs straight after and the use is
                // reported as done.
                DrinkPotion();
                onComplete?.Invoke();
                return true;
            }
            else
                return base.TriggerQuickUse(onComplete);
        }

        public override void TriggerQuickSelection(Action onComplete)
        {
            if(itemData.isDrinkingPotion.Get())
            {
                DrinkPotion();
                onComplete?.Invoke();
            }
            else
            {
                // Thrown potions are equipped and unsheathed instead. If the potion is already
                // equipped or equipping fails, nothing happens and onComplete is not called.
                if (!equipped && Equip(false))
                {
                    stateHandler.UnSheath();
                    onComplete?.Invoke();
                }
            }
        }

        void IHoverItem.OnHoverStateChange(bool hoverState)
        {
            // Passes the hover change to every effect of each status entry with the skill-scaled
            // level, so previews use the same level as the tooltips.
            foreach (var leveledStatusEffect in itemData.areaOfEffect.Get())
            {
                foreach (var effect in leveledStatusEffect.StatusEffect.effects)
                {
                    effect.OnInventoryHover(hoverState, GetPotionLevel(leveledStatusEffect), leveledStatusEffect.Lifetime);
                }
            }
        }

        Color UI.IQuickslotColored.QuickslotColor
        {
            get
            {
                LeveledStatusEffect[] leveledStatusEffects = itemData.areaOfEffect.Get();
                // Falls back to white when there is no first entry or it has no colour.
                if (leveledStatusEffects.Length == 0 || leveledStatusEffects[0] == null || leveledStatusEffects[0].StatusEffect == null || leveledStatusEffects[0].StatusEffect.Color == null)
                    return Color.white;

                Color color = leveledStatusEffects[0].StatusEffect.Color.color;
                // Alpha is forced to 1 so the quickslot tint is opaque whatever the effect
                // colour's transparency.
                color.a = 1;
                return color;
            }
        }

        public override string GetFullItemName()
        {
            string st = itemData.itemName.Get();
            LeveledStatusEffect[] sts = itemData.areaOfEffect.Get();
            if (sts == null || sts.Length == 0 || sts[0] == null)
                return st;

            // A positive visualLevel overrides the first entry's own Level, and no skill scaling
            // applies here. For example, visualLevel 0 and a first-entry Level of 3 put
            // RomanNumerals.ToRoman(3) in place of {lvl} and that effect's name in place of
            // {name}.
            float level = itemData.visualLevel.Get() > 0 ? itemData.visualLevel.Get() : sts[0].Level;
            return st.Replace("{lvl}", RomanNumerals.ToRoman(level)).Replace("{name}", sts[0].StatusEffect.statusEffectName);
        }

        /// <summary>
        /// Get whether this throwing potion can be used as a ranged item by the player.
        /// </summary>
        /// <returns></returns>
        public override bool EnableRanged()
        {
            return !itemData.isDrinkingPotion.Get();
        }

        public override float GetAIValue(bool isEnemy)
        {
            // Returns -1 when scored for the wrong side: drinking potions against enemies, and
            // thrown potions for the user's own side.
            if (isEnemy == itemData.isDrinkingPotion.Get()) return -1;//skip drinking potions for throwing potions and vice versa

            float value = base.GetAIValue(isEnemy);
            LeveledStatusEffect[] statusEffects = itemData.areaOfEffect.Get();
            for (int i = 0; i < statusEffects.Length; i++)
            {
                var effectValue = statusEffects[i].StatusEffect.GetAIValue(GetPotionLevel(statusEffects[i]), inventory.OwnerChar);

                // Parsed as (aiType == Enemy) != isEnemy: an effect counts positive when its AI
                // type matches the side being scored and negative otherwise. For example, scoring
                // a thrown potion against an enemy adds Enemy-type effects and subtracts all
                // others.
                if (statusEffects[i].StatusEffect.aiType == StatusEffectData.AIStatusEffectType.Enemy != isEnemy)
                    value -= effectValue;
                else
                    value += effectValue;
            }

            return value;
        }

        public override int GetFullItemMoneyValue()
        {
            // A positive fixed money value wins outright.
            if (itemData.moneyValue.Get() > 0)
                return itemData.moneyValue.Get();

            RPGBalanceSheet balanceSheet = RPGBalanceSheet.Instance;
            float total = 0;
            foreach (var she in itemData.areaOfEffect.Get())
            {
                // Each entry costs the balance sheet's price at its level, truncated to an int
                // (level 2.7 reads row 2), times the effect's itemMoneyCost. The sum is then
                // scaled by the potion's costMultiplier and rounded to an int.
                float level = itemData.visualLevel?.Get() > 0 ? itemData.visualLevel.Get() : she.Level;
                var multiplier = she.StatusEffect.itemMoneyCost;
                total += balanceSheet.statusEffectMoneyCost.GetFloat((int)level) * multiplier;
            }
            float potionCostMultiplier = itemData.costMultiplier.Get();
            return Mathf.RoundToInt(total * potionCostMultiplier);
        }

        public override List<ItemStatInfo> GetItemStatInfos()
        {
            // No stat rows; this item's effect descriptions come from GetStatusEffectTooltips.
            return new List<ItemStatInfo>();
        }

        Dictionary<LeveledStatusEffect, string> UI.IStatusEffectTooltipItem.GetStatusEffectTooltips()
        {
            Dictionary<LeveledStatusEffect, string> dict = new();
            // Drinking potions ask for the unsheathed-effects form of each tooltip.
            bool unsheathedEffects = itemData.isDrinkingPotion.Get();
            foreach (var she in itemData.areaOfEffect.Get())
            {
                string tooltip = she.StatusEffect.GetTooltip(GetPotionLevel(she), she.Lifetime, unsheathedEffects);
                // Empty tooltips are left out. Each status entry must appear only once in the
                // array, since Dictionary.Add throws on a repeated key.
                if (!string.IsNullOrEmpty(tooltip))
                    dict.Add(she, tooltip);
            }
            return dict;
        }

        public override bool OnInventorySelect(int mouse)
        {
            // Selecting a drinking potion drinks it whatever the mouse value, and reports the
            // selection as handled.
            if (itemData.isDrinkingPotion.Get())
            {
                DrinkPotion();
                return true;
            }
            return base.OnInventorySelect(mouse);
        }

        public void DrinkPotion()
        {
            // The effects and drink sound only happen when the potion has status entries.
            if (itemData.areaOfEffect.Get().Length > 0)
            {
                ApplyToCharacter(Character);
                SoundManager.PlayAudioAtPoint(itemData.onDrinkSounds.Get(), Character.Transform.position, MixerGroup.sfx);
            }

            // Spawns the optional leftover item at the hand, or at eye height when GetLeftHand
            // returns null, and registers it with the current map cell.
            if (itemData.itemOnDrink.Get() != null)
            {
                var instance = SpawnPickupItem(ItemData.CreateItemInstance(itemData.itemOnDrink.Get()));
                if (Character.GetLeftHand() != null)
                {
                    instance.transform.position = Character.GetRightHand().position;
                }
                else
                {
                    instance.transform.position = Character.EyePosition;
                }
                WorldManager.instance.currentMap.MoveGameObjectToCell(instance.gameObject);
                if (instance.TryGetComponent(out Rigidbody rb))
                {
                    // The explosion origin is offset from the object by a random amount between 0
                    // and 1 on each axis, so the push direction varies from drink to drink.
                    var pos = instance.transform.position;
                    pos += new Vector3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
                    rb.AddExplosionForce(RPGBalance.Instance.drinkPotionBottleForce, pos, RPGBalance.Instance.drinkPotionBottleRange, 1, RPGBalance.Instance.drinkPotionBottlePhysics);
                }
            }
            // Consumes one unit of this stack after the effects and the spawned item are handled.
            inventory.RemoveItem(this, 1, false, true);
        }

        private float GetPotionLevel(LeveledStatusEffect effect)
        {
            // Falls back to the player's stats when the item has no Character.
            CharacterBase u = Character ? Character : PlayerCharacter.instance;
            float l = effect.Level;

            // we don't want to change the level of enemy potions
            if (Character is NonPlayerCharacter) return l;
            // Only a holder that is a NonPlayerCharacter gets the raw level; with no holder, the
            // player's stats scale it.
            bool drinkPotion = itemData.isDrinkingPotion.Get();

            // Both branches read agility, so the same attribute scales drinking and thrown
            // potions.
            var a = u.Stats.attributes.stats[(drinkPotion ? CoreStats.agility : CoreStats.agility)].Value;
            var s = u.Stats.skills.stats[CoreStats.alchemy].Value;
            float sa = RPGBalanceSheet.Instance.potionLevelSkillAdd;
            float sm = RPGBalanceSheet.Instance.potionLevelSkillMult;
            float aa = RPGBalanceSheet.Instance.potionLevelAttributeAdd;
            float am = RPGBalanceSheet.Instance.potionLevelAttributeMult;

            // Multiplies the level by a skill factor and an attribute factor, both built from
            // balance-sheet values. Example: level 2, alchemy 10 with mult 0.1 and add 1, and
            // agility 5 with mult 0.1 and add 1 gives 2 × 2 × 1.5 = 6.
            return l * ((s * sm) + sa) * ((a * am) + aa);
        }

        private void ApplyToCharacter(CharacterBase character)
        {
            // Applies every status entry at once, passing this item's Character as the source.
            character.ApplyEffects(itemData.areaOfEffect.Get(), Character, StatusEffectVisibility.ShowEverywhere, true);
        }

        public override void OnProjectileHit(Projectile projectile, Vector3 position, IDamagable damagable, CharacterBase hitChar)
        {
            //play noise for hit
            CharacterManager.Instance.PlayAISound(position, 15, null, new EmptyAIMessage());

            // With status entries, gathers characters within areaOfEffectRange into the shared
            // buffer and skips the item's own Character unless aoeApplyToSelf is set. Afterwards,
            // the area particles are spawned with scaling by that range; they also appear when
            // nothing was hit and there are no entries.
            if (itemData.areaOfEffect.Get().Length > 0)//affects an aoe for this item
            {
                int count = CharacterManager.Instance.GetCharactersInAreaNonAloc(characterBuffer, position, itemData.areaOfEffectRange.Get(), true);
                for (int i = 0; i < count; i++)
                {
                    if(itemData.aoeApplyToSelf.Get() || characterBuffer[i]!=Character)
                        ApplyToCharacter(characterBuffer[i]);
                }
            }
            else if (hitChar)//we hit a character but don't have an aoe effect
            {
                if(itemData.areaOfEffect.Get().Length>0)//apply the single potion effects to this character as well
                {
                    ApplyToCharacter(hitChar);
                }
                // Reached only when the potion has no status entries, so only the unscaled
                // single-hit particles appear, and the return skips the area particles.
                SpawnParticles(projectile, itemData.singleEffectParticles.Get(), position, false);
                return;//don't spawn aoe effect
            }

            //spawn aoe effect
            SpawnParticles(projectile, itemData.areaOfEffectParticles.Get(), position, true);
        }

        private void SpawnParticles(Projectile projectile, GameObject prefab, Vector3 position, bool setScale)
        {
            if (!prefab)
                return;

            // The tint comes from the first entry's status colour, or is null when there are no
            // entries.
            var color = itemData.areaOfEffect.Get().Length>0 ? itemData.areaOfEffect.Get()[0]?.StatusEffect.Color : null;

            GameObject effectObject = VisualEffectUtilities.SpawnAOEEffect(
                    prefab,
                    position,
                    setScale,
                    itemData.areaOfEffectRange.Get(),
                    Character,
                    color);

            var myRB = effectObject.GetComponent<Rigidbody>();
            var otherRB = projectile.GetComponent<Rigidbody>();

            // When both objects have rigidbodies, the projectile's velocity is applied as an
            // instant velocity change so the effect keeps moving with the throw.
            if (myRB && otherRB)
            {
                myRB.AddRelativeForce(otherRB.velocity, ForceMode.VelocityChange);
            }
        }
    }
}
