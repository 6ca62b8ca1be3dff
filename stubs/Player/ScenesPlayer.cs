// Stand-in for the editor's player content: the player prefab's controller and navigator settings, the race rig's body and face parts, and the balance assets.
using System.Collections.Generic;
using Garrato.Animation;
using Garrato.Avatar;
using UnityEngine;

namespace Garrato.Player
{
    public static partial class GameContent
    {
        // The player prefab's parts for a playable character: the walk controllers crouch and take fall damage, the navigator's
        // ground check reaches below the controller's skin (its feet rest 0.08 above the ground), fall damage and the photo mode's emotes.
        static void PlayerParts(GameObject root, PlayerCharacter player)
        {
            foreach (string walk in new[] { "walkControllerFP", "walkControllerTP" })
            {
                var controller = (PlayerController)Get(player, walk);
                controller.enableCrouching = true;
                controller.enableFallDamage = true;
            }
            ((Garrato.AI.CharControllerNavigator)Get(player, "navigatorAsset")).groundedOffset = 0.1f;
            root.AddComponent<FallDamageController>();
            root.AddComponent<CharacterEmotePlayer>().character = player;
        }

        // The player's name (saves are named after it).
        static void PlayerName(CharacterData data) => Param((Parameter)Get(data, "charName"), new CharacterRandomName("Player"));

        // The rig's spine and head (with the eyes), its CharacterRig with the face parts (expressions, blinking, lip sync and eye movement)
        // and the blend-shape merger that feeds them.
        static void RigParts(GameObject rig, Transform root)
        {
            var spine = new GameObject("Spine").transform;
            spine.SetParent(root, false);
            spine.localPosition = new Vector3(0, 1, 0);
            var head = new GameObject("Head").transform;
            head.SetParent(spine, false);
            head.localPosition = new Vector3(0, 0.6f, 0);
            var parts = rig.AddComponent<CharacterRig>();
            parts.eyeMovement = head.gameObject.AddComponent<EyeMovement>();
            foreach (string side in new[] { "L", "R" })
            {
                var eye = new GameObject("Eye." + side).transform;
                eye.SetParent(head, false);
                eye.localPosition = new Vector3(side == "L" ? -0.03f : 0.03f, 0.05f, 0.08f);
                parts.eyeMovement.eyes.Add(eye);
            }
            // Each expression shows through the blend shape of its name, and the blinks through "blink" (the editor's serialized fields).
            parts.expressionAnimator = head.gameObject.AddComponent<ExpressionAnimator>();
            var keys = new List<string>();
            for (var e = ExpressionAnimator.Expression.pleasant; e <= ExpressionAnimator.Expression.smirk; e++)
                keys.Add("{\"shapeKey\":\"" + e + "\",\"expression\":\"" + e + "\"}");
            JsonUtility.FromJsonOverwrite("{\"transitionSpeed\":4,\"expressions\":[" + string.Join(",", keys) + "]}", parts.expressionAnimator);
            parts.avatarBlinking = head.gameObject.AddComponent<AvatarBlinking>();
            JsonUtility.FromJsonOverwrite("{\"blendShapeKey\":\"blink\",\"blinkDelayMin\":2,\"blinkDelayMax\":6,\"blinkSpeed\":10}", parts.avatarBlinking);
            parts.lipSyncAnimator = head.gameObject.AddComponent<LipsyncAnimator>();
            // Merges the worn meshes' blend shapes into the avatar's combined mesh and tells the face parts (expressions, blinking).
            rig.AddComponent<AvatarBlendShapeComponent>();
        }

        // The rig's colliders: a solid capsule for the body on the spine and one for the head, each made a CharacterBodyPart that blades and projectiles hit.
        static AvatarColliderList BodyColliders() => new AvatarColliderList
        {
            colliders = new List<AvatarBoneCollider>
            {
                new AvatarBoneCollider { boneName = "Spine", type = CharacterBodyPartType.Body, collision = true, radius = 0.25f, height = 1.5f, direction = 1, offset = new Vector3(0, -0.3f, 0) },
                new AvatarBoneCollider { boneName = "Head", type = CharacterBodyPartType.Head, collision = true, radius = 0.12f, height = 0.3f, direction = 1, offset = new Vector3(0, 0.05f, 0) },
            },
        };

        // The balance asset: fall damage is on (the other values are the asset's defaults); training to a level costs 10 gold times that level.
        // The next level takes 100 XP times the level (2000 at level 20, where a kill of a level 20 NPC gives 120 and a dialog check 45 to 135).
        static void Balance(RPGBalance balance)
        {
            balance.enableFallDamage = true;
            balance.characterXPRequirement = AnimationCurve.Linear(0, 0, 30, 3000);
            balance.trainingAttributeCostPerLevel = AnimationCurve.Linear(0, 0, 100, 1000);
            balance.trainingSkillCostPerLevel = AnimationCurve.Linear(0, 0, 100, 1000);
        }

        // The balance sheet: stamina (about 100 at level 1 and 190 at the start's level 20, refilled in 20 s, a sprint spends 10 a second and a little more each level),
        // prices that scale with the level of spells, effects and enchantments, and lock picking (a lock's level against the thievery skill).
        // Each skill or attribute factor below is 1 + 0.02 x its value (2 at 50, 3 at 100); a skill under an item's minimum halves it.
        static void BalanceSheet(RPGBalanceSheet sheet)
        {
            // Health about 100 at level 1 and 186 at level 20 (endurance 24); mana as stamina; breath 22 s at endurance 24, then 10 damage a second.
            sheet.maxHealthAdd = 50;
            sheet.maxHealthAddPerAttr = 2;
            sheet.maxHealthMultAttrPerLvl = 0.1f;
            sheet.maxHealthAddPerLvl = 2;
            sheet.maxHealthMult = 1;
            sheet.maxHealthPlayerMult = 1;
            sheet.maxManaAdd = 50;
            sheet.maxManaAddPerAttr = 2;
            sheet.maxManaAddPerLvl = 5;
            sheet.maxManaMultAttrPerLvl = 0.04f;
            // Mana refills in about 30 s (7 a second at level 20, intelligence 24).
            sheet.manaGrowthAdd = 1;
            sheet.manaGrowthAddPerAttr = 0.1f;
            sheet.manaGrowthMultAttr = 0.005f;
            sheet.manaGrowthAddPerLvl = 0.05f;
            sheet.maxBreathAdd = 10;
            sheet.maxBreathAddPerAttr = 0.5f;
            sheet.breathReductionPerSecond = 1;
            sheet.breathDamagePerSecond = 10;

            sheet.maxStaminaAdd = 50;
            sheet.maxStaminaAddPerAttr = 2;
            sheet.maxStaminaAddPerLvl = 5;
            sheet.maxStaminaMultAttrPerLvl = 0.04f;
            sheet.staminaGrowthMult = 0.05f;
            sheet.staminaGrowthMultNoWeapon = 1;
            sheet.staminaLossBase = 10;
            sheet.staminaLossPerLvl = 0.5f;
            sheet.staminaLossMultNoWeapon = 1;
            // A jump costs 10 (a little less each level), a hard swing 20, a block 10, a parry 5 and a bow shot 10, times the item's multiplier.
            sheet.staminaJumpCostBase = 10;
            sheet.staminaJumpCostPerLvl = 0.1f;
            sheet.staminaMeleeHardAttackCost = 20;
            sheet.staminaMeleeBlockCost = 10;
            sheet.staminaMeleeParryCost = 5;
            sheet.staminaBowCost = 10;

            // Damage: the weapon's (and the arrow's) times the skill and attribute factors; NPCs' weapons deal their own.
            // Worn armour's rating is its own times the skill factor, taken off a hit down to a fifth of it.
            sheet.meleeDamageSkillAdd = sheet.bowDamageSkillAdd = sheet.arrowDamageSkillAdd = sheet.throwingDamageSkillAdd = 1;
            sheet.meleeDamageSkillMult = sheet.bowDamageSkillMult = sheet.arrowDamageSkillMult = sheet.throwingDamageSkillMult = 0.02f;
            sheet.meleeDamageAttributeAdd = sheet.bowDamageAttributeAdd = sheet.arrowDamageAttributeAdd = sheet.throwingDamageAttributeAdd = 1;
            sheet.meleeDamageAttributeMult = sheet.bowDamageAttributeMult = sheet.arrowDamageAttributeMult = sheet.throwingDamageAttributeMult = 0.02f;
            sheet.meleeDamageMinimumSkillMultiplier = sheet.bowDamageMinimumSkillMultiplier = sheet.throwingDamageMinimumSkillMultiplier = 0.5f;
            sheet.meleeDamageNpcMult = sheet.bowDamageNpcMult = sheet.throwingDamageNpcMult = 1;
            sheet.armorRatingSkillAdd = 1;
            sheet.armorRatingSkillMult = 0.02f;
            sheet.armorRatingMultiplier = 1;
            sheet.armorRatingMinimumSkillMultiplier = 0.5f;
            sheet.maxDamageThresholdMult = 0.2f;
            // An NPC's own attacks: 5 + level x the strength factor (6.5 at level 1, 35 at level 20 with strength 24).
            sheet.simpleDamageAdd = 5;
            sheet.simpleDamageMult = 1;
            sheet.simpleDamageStrengthAdd = 1;
            sheet.simpleDamageStrengthMult = 0.02f;
            sheet.simpleDamageNpcVsNpcMult = 1;

            // The level a spell, potion or enchantment works at is its own times the skill and attribute factors. A spell needs skill 5 + 10 x its level,
            // costs 5 + 5 x its level + its level x its mana cost, and an intelligence of 0 to 100 gives its hits a crit chance of 0.1 to 0.2.
            sheet.spellLevelSkillAdd = sheet.potionLevelSkillAdd = sheet.itemEnchantmentSkillAdd = 1;
            sheet.spellLevelSkillMult = sheet.potionLevelSkillMult = sheet.itemEnchantmentSkillMult = 0.02f;
            sheet.spellLevelAttributeAdd = sheet.potionLevelAttributeAdd = sheet.itemEnchantmentAttributeAdd = 1;
            sheet.spellLevelAttributeMult = sheet.potionLevelAttributeMult = sheet.itemEnchantmentAttributeMult = 0.02f;
            sheet.spellLevelMinimumSkillMultiplier = 0.5f;
            sheet.spellMinimumSkillRequirementAdd = 5;
            sheet.spellMinimumSkillRequirementMult = 10;
            sheet.manaCostAdd = 5;
            sheet.manaCostAddPerSpellLvl = 5;
            sheet.manaCostPerSpellLvl = 1;
            sheet.spellCritAttributeAdd = 0.1f;
            sheet.spellCritAttributeMult = 0.001f;

            sheet.spellMoneyCost = new LevelRange(new[] { 1, 100 }, new[] { 1f, 100f });
            sheet.statusEffectMoneyCost = new LevelRange(new[] { 1, 100 }, new[] { 1f, 100f });
            sheet.enchantmentMoneyCost = new LevelRange(new[] { 1, 100 }, new[] { 1f, 100f });

            sheet.lockLevelAdd = 2;
            sheet.lockLevelMultiplier = 2;
            sheet.lockPickSkillAdd = 10;
            sheet.lockPickSkillMult = 1;

            // Pickpocketing fails with a chance of (0.1 + 0.02 x the target's level) x (1 + 0.1 x the weight) x (1 + 0.01 x the value),
            // divided by the thievery and agility factors: a 1 kg item worth 10 from a level 1 NPC fails 1 in 14 at the start.
            sheet.pickpocketAdd = 0.05f;
            sheet.pickpocketTargetAdd = 0.05f;
            sheet.pickpocketTargetMult = 0.02f;
            sheet.pickpocketItemWeightAdd = 1;
            sheet.pickpocketItemWeightMult = 0.1f;
            sheet.pickpocketItemValueAdd = 1;
            sheet.pickpocketItemValueMult = 0.01f;
            sheet.pickpocketSkillAdd = sheet.pickpocketAttributeAdd = 1;
            sheet.pickpocketSkillMult = sheet.pickpocketAttributeMult = 0.02f;
        }
    }
}
