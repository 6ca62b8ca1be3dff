/*
 * Holds the game's tuning numbers as a single ScriptableObject asset that is reached through the
 * lazily loaded static Instance property. Public fields are grouped under inspector headers
 * covering combat, stealth, AI, movement, trading, bounties and progression. The only logic
 * besides loading is TestExperienceNeeded, a debug method that evaluates the XP curve over a range
 * of levels and logs the XP and kill counts it implies.
 */
using UnityEngine;
using System;
using Pathfinding;
using Pathfinding.RVO;
using Random = UnityEngine.Random;

namespace Garrato
{
	/// <summary>
	/// Field initializers here are only defaults. When the asset loads, the values saved in it
	/// replace them, so changing a number in code does not change an existing asset.
	/// </summary>
	public class RPGBalance : ScriptableObject
	{
		/// <summary>
		/// Cached asset reference. The comparison in Instance uses UnityEngine.Object equality, so
		/// a destroyed or unloaded asset also reads as null and is loaded again.
		/// </summary>
		private static RPGBalance instance;

		/// <summary>
		/// Loaded lazily from Resources on first use. If no asset named "rpgbalance" exists, this
		/// returns null and tries again on every access.
		/// </summary>
		public static RPGBalance Instance
		{
			get
			{
				if (instance == null)
				{
					// Resources.Load takes a path without an extension, relative to any Resources
					// folder. It yields null if the asset there is not an RPGBalance.
					instance = Resources.Load<RPGBalance>("rpgbalance");
				}

				return instance;
			}
		}
		
		[Space]
		[SerializeField] private int experienceTestLevelStart = 20;
		/// <summary>
		/// A delta of 0 logs one level. A negative delta makes the loop bound smaller than the
		/// start, so nothing is logged except totals of zero.
		/// </summary>
		[SerializeField] private int experienceTestLevelDelta = 1;
		
		[Header("Demo Hacks")]
		public float minMaxHealth = 100;
		/// <summary>
		/// A negative multiplier: these are scale factors, and their meaning depends on the code
		/// that reads them.
		/// </summary>
		public float difficultyPlayerHealthMultiplier = -0.5f;
		public float difficultyNPCHealthMultiplier = 0.5f;
		public float forceDamageAwarenessDistance = 12;
		public float npcBowDamageMult = 1;
		public float npcSwordDamageMult = 1;
		public float npcSpellDamageMult = 1;
		public float lastHasDialogCheckTime = 1;
		
		[Header("Damage")]
		public float meleeDamageRangeExtension = 0.2f;
		/// <summary>
		/// Parried hits deal one sixth of damage and blocked hits deal half.
		/// </summary>
		public float parryDamageMult = 1 / 6f;
		public float blockDamageMult = 0.5f;
		public float baseStunChance = 1 / 3f;
		public float basicStunTime = 4;
		public float parryStunTime = 2;
		public float playerStunTime = 0.8f;
		public float stunKnockbackForce = 1;
		public float headDamageMultiplier = 2;
		
		[Space]
		public float defaultCriticalHitChanceMultiplier = 0.2f;

		[Header("Lock")]
		public float lockBreakMult = 0.1f;
		
		public float lockBreakAdd = 0.10f;

		[Header("Perception")]
		public float soundPerceptionMult = 1 / 4f;
		
		[Header("Stealth")]
		public float aiSoundMoveBaseMult = 100;
		public float aiSoundMoveStealthMult = 1;
		public float aiSoundMoveAgilityMult = 0.2f;
		public float aiSoundMoveCrouchMult = 0.5f;
		public float aiSoundMoveRunMult = 1;
		public float aiSoundMoveSprintMult = 1.5f;
		public float stealthHitMultiplier = 1f;
		public float stealthAltHitMultiplier = 1f;
		public float aiVisBaseMult = 100;
		public float aiVisStealthMult = 1;
		/// <summary>
		/// Has no initializer, so it is 0 unless the asset sets it.
		/// </summary>
		public float aiSoundMoveCrouchStealthMult;
		/// <summary>
		/// Starts with no keys, so any shape it has comes from the asset's saved data.
		/// </summary>
		public AnimationCurve stealthAffectDistanceCurve = new AnimationCurve();
		public AnimationCurve baseAffectDistanceCurve = new AnimationCurve();
		public bool applyStealthModWhenAware;
		
		[Header("Speed")]
		public float charSpeedPow = 0.2f;
		public float charSpeedMult = 2.0f;
		public float charSpeedMultAlt = 0.2f;
		public float charSpeedAdd = 0.5f;
		public float runSpeedMultiplier = 1.8f;
		public float sprintSpeedMultiplier = 2.5f;
		public float crouchSpeedMultiplier = 0.5f;
		public float walkSpeedMultiplier = 1.0f;
		public float charBackwardsMult = 0.7f;
		public float npcSpeedMult = 0.7f;
		
		[Header("Jump")]
		public float jumpBase = 3f;
		public float jumpMult = 0.07f;
		public float waterJumpSpeed = 2f;
		
		[Header("Fall Damage")]
		public bool enableFallDamage;
		public float fallDamageDistance = 7f;
		public float fallDamageMultiplier = 1.0f;
		public float fallDamageAdder = 1.0f;
		
		[Header("Auto Stat Calc")]
		public float autoSkillMult = 0.7692308f;
		public float autoSkillBase = 1.4f;
		public float majorSkillBoost = 10;
		public float autoSkillNPCMultPerLvl = 0.7692308f;
		public float autoSkillNPCBase = 1.4f;

		[Header("AI")]
		public int slowUpdateLoopDelay = 1;
		public float conditionCheckDelay = 0.2f;
		public float autoTeleportNPCDistance = 40;
		public float autoTeleportObjectDistance = 30;
		public float autoTeleportMinTravelDistance = 10;
		public float nonPlayerAISoundMultiplier = 0.5f;

		[Space]
		public int autoDialogDistance = 9;
		public int autoDialogCheckDelay = 10;
		public Vector2 dialogFocusTeleportPosition;
		public float dialogFocusTeleportDifference;
		public float dialogFocusFailDistance = 9;
		public float dialogFocusDistance = 9;

		[Space]
		public float heroRunAlwaysValue = 0.25f;
		public AnimationCurve healthRunPercentageHero = new AnimationCurve();

		[Space]
		public float damageReduceRelationshipBy = 1;
		public float damageReduceRelationshipByWeak = 0.5f;
		public float damageReduceEnemyRadius = 25;

		[Space]
		public int attackerMaxPerTarget = 3;

		public float stealItemValueRelationshipMod = 1;

		public float aiMeleeDistanceCost = 0.5f;
		
		public bool aiEnableMeleePathCheck = true;

		//Vision Idle to Search 1
		public float idleVisionCheck = 1f;
		public float idleVisionCheckMin = 1f;

		//if lose attack target will look for them 
		public float investigateVisionCheck = 0.5f;

		//Vision Attacking 1
		public float attackVisionCheck = 1;

		public float aiModPerSecondPw = 1.5f;
		
		[Header("AI Light Checks")]
		public float aiPerLightIntensity = 1;

		public bool enableLightCheckDuringAware;
		public bool enableLightShadows;
		public bool enableLightShadowsDuringAware;
		public AnimationCurve lightCheckIntensityDistanceCurve = new AnimationCurve();

		[Header("AI Awareness")]
		public float baseAIAwarenessPerSecond = 3;
		public AnimationCurve AIAwarenessDistanceCurve = new AnimationCurve();

		[Header("Shake")] 
		public float shakeMagnitudeMult = 1f;
		public float shakeRoughnessMult = 1f;
		public float shakeFadeInTimeMult = 1f;
		public float shakeFadeOutTimeMult = 1f;

		/// <summary>
		/// With these default keys the curve is 0 from 0 to 0.25, rises to 1 by 0.3, holds 1 until
		/// 0.7 and falls back to 0 by 0.75. For example, evaluating 0.5 gives 1 and evaluating 0.1
		/// gives 0. The keys have zero tangents, so the rises and falls are smooth rather than
		/// linear.
		/// </summary>
		[Header("Volume")] 
		public AnimationCurve ambientBrightnessCurve = new AnimationCurve()
		{
			keys = new Keyframe[]
			{
				new Keyframe(0f, 0f),
				new Keyframe(0.25f, 0f),
				new Keyframe(0.3f, 1f),
				new Keyframe(0.7f, 1f),
				new Keyframe(0.75f, 0f),
				new Keyframe(1f, 0f),

			}
		};
		
		[Header("Trading")]
		public float merchantSellValueMult = 1.55f;

		public float merchantBuyValueMult = 0.45f;

		public float merchantSpeechSkillMult = 0.5f;

		public float merchantUnsupportedBuyMult = 0.5f;
		public float merchantUnsupportedSellMult = 1.5f;
		
		[Header("Door")]
		public float baseDoorHealth = 30;

		public float levelDoorHealth = 20;

		[Header("Animation")]
		public float forwardVelocityMultiplier = 0.5f;

		[Header("Physics")]
		public float characterControllerKnockbackLerp = 5;

		public float characterControllerMassMultiplier = 40;

		[Header("Drink Potion")]
		public ForceMode drinkPotionBottlePhysics = ForceMode.Impulse;
		public float drinkPotionBottleForce = 100f;
		public float drinkPotionBottleRange = 3f;

		[Header("Bounties")]
		public int killBounty = 1000;
		public int attackBounty = 100;
		public int breakObjectBounty = 100;
		public int lockpickBounty = 400;
		public int illigalSpellcastBounty = 400;
		public float stealBountyMult = 1;

		[Header("Kill Timer")]
		public float killTimerAmountIdle = -0.2f;

		public float killTimerAmountCombat = -1f;

		public float killTimerAmountHit = -1f;

		[Header("Misc")]
		public int levelCap = 30;

		public int attributeLevelCap = 100;

		public int skillLevelCap = 100;
		
		public int killXpPerLevelBase = 20;

		public int killXpPerLevelMultiplier = 5;

		public float impactChanceToStun = 0.5f;

		public int merchantItemRefillDays = 7;

		public int merchantGoldRefillDays = 2;

		public float restEnemyDistance = 15;

		public int itemTransferAskCount = 5;

		public float creationJoinFactionRelationship = 3;
		/// <summary>
		/// Has no initializer, so it is 0 unless the asset sets it, unlike the value of 3 used when
		/// joining.
		/// </summary>
		public float creationNotJoinFactionRelationship;

		public float spellScrollRequirementMultiplier = 0.5f;

		public float rangedStatPauseOnEmptyTime = 3;

		public float scrollManaCostMultiplier = 0.5f;

		public float playerDamageCameraShakeMultiplier = 0.8f;

		[Header("Training")]
		public AnimationCurve trainingSkillCostPerLevel;

		public AnimationCurve trainingAttributeCostPerLevel;

		//formula in Levels
		public AnimationCurve characterXPRequirement = new AnimationCurve()
		{
			keys = new Keyframe[]
			{
				new Keyframe(0, 0),
				new Keyframe(1, 0),
				new Keyframe(2, 1),
				new Keyframe(4, 1),
			}
		};

		[Header("Debugging")]
		public bool enableRPGConsoleLogging = true;

		/// <summary>
		/// Logs XP and kill counts from experienceTestLevelStart to start plus delta, inclusive.
		/// For example, start 20 and delta 1 logs levels 20 and 21.
		/// </summary>
		public void TestExperienceNeeded()
		{
			// These totals sum every logged level, so the final line gives the whole range's cost.
			int totalExpRequirement = 0;
			int totalKillRequirement = 0;

			// The upper bound is inclusive, so start 20 and delta 1 runs i = 20 and i = 21.
			for (int i = experienceTestLevelStart; i <= experienceTestLevelStart + experienceTestLevelDelta; i++)
			{
				// Rounds fractional curve values up, so a value of 0.5 still counts as 1 XP. The
				// float cast in the kill line keeps the division from truncating. With integer
				// division, 1 XP over 120 per kill would give 0 kills instead of 1.
				int expRequirement = Mathf.CeilToInt(characterXPRequirement.Evaluate(i));
				// XP per kill is base plus multiplier times level, so level 20 with the defaults
				// gives 20 + 5·20 = 120, and kills are rounded up.
				int kills = Mathf.CeilToInt((float)expRequirement / (killXpPerLevelBase + killXpPerLevelMultiplier * i));

				// Prints level, XP and kills. With the default curve the last key is (4, 1) and
				// the default wrap mode holds that value, so level 20 prints "20: 1,1".
				Debug.Log($"{i}: {expRequirement},{kills}");

				totalExpRequirement += expRequirement;
				totalKillRequirement += kills;
			}
			
			// With the default fields and curve, levels 20 and 21 each need 1 XP and 1 kill, so
			// this prints 2 XP and 2 kills.
			Debug.Log($"Total Requirement: ({totalExpRequirement} XP), ({totalKillRequirement} kills)");
		}
	}
}
