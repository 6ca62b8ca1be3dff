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
        static void Balance(RPGBalance balance)
        {
            balance.enableFallDamage = true;
            balance.trainingAttributeCostPerLevel = AnimationCurve.Linear(0, 0, 100, 1000);
            balance.trainingSkillCostPerLevel = AnimationCurve.Linear(0, 0, 100, 1000);
        }

        // The balance sheet: stamina (about 100 at the start, refilled in 20 s, a sprint spends 10 a second and a little more each level),
        // prices that scale with the level of spells, effects and enchantments, and lock picking (a lock's level against the thievery skill).
        static void BalanceSheet(RPGBalanceSheet sheet)
        {
            sheet.maxStaminaAdd = 50;
            sheet.maxStaminaAddPerAttr = 2;
            sheet.maxStaminaAddPerLvl = 5;
            sheet.maxStaminaMultAttrPerLvl = 0.04f;
            sheet.staminaGrowthMult = 0.05f;
            sheet.staminaGrowthMultNoWeapon = 1;
            sheet.staminaLossBase = 10;
            sheet.staminaLossPerLvl = 0.5f;
            sheet.staminaLossMultNoWeapon = 1;

            sheet.spellMoneyCost = new LevelRange(new[] { 1, 100 }, new[] { 1f, 100f });
            sheet.statusEffectMoneyCost = new LevelRange(new[] { 1, 100 }, new[] { 1f, 100f });
            sheet.enchantmentMoneyCost = new LevelRange(new[] { 1, 100 }, new[] { 1f, 100f });

            sheet.lockLevelMultiplier = 2;
            sheet.lockPickSkillAdd = 10;
            sheet.lockPickSkillMult = 1;
        }
    }
}
