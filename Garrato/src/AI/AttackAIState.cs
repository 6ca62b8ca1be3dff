/*
 * Runs a character's combat behaviour. On entry it marks the character busy and attacking, checks
 * the flee conditions and subscribes to targeting, damage and stun events. Each Update refreshes
 * the blackboard detection values and gives up once the target has been neither newly acquired nor
 * hit back for a while. At most once per attack cost delay it picks the lowest-cost attack through
 * RunBestAttack, which instantiates a copy of that CharacterAttack and drives its Update.
 * Completion, stun changes, target changes and target death feed back into RunBestAttack or clear
 * the attack, and the target's enemy tracker is told when awareness starts and stops.
 */
using System;
using System.Collections.Generic;
using Garrato.Utility;
using Drawing;
using ImGuiNET;
using Garrato.Animation;
using Garrato.Avatar;

using UnityEngine;
using Random = UnityEngine.Random;

namespace Garrato.AI
{
	[CreateAssetMenu(menuName = "Garrato/AI/States/Attack Package")]
	public class AttackAIState : AIState
	{
		[Serializable]
		public class AttackList
		{
			public List<CharacterAttack> attacks = new List<CharacterAttack>();
		}
		
		private static readonly Unity.Profiling.ProfilerMarker attackCostMarker = new Unity.Profiling.ProfilerMarker("Attack Cost");
		private static readonly Unity.Profiling.ProfilerMarker attackUpdateMarker = new Unity.Profiling.ProfilerMarker("Attack Update");
		#region Settings
		[Header("Yell")]
		[SerializeField] private CharacterAIUtility.YellState yell;

		[Header("Settings")]
		[SerializeField] private float visionForesight = 4.0f;
		#endregion

		#region Timer Settings

		[Header("Timer")]
		public float giveUpDelay = 30;
		/// <summary>
		/// How far ahead of the current time the blackboard's giveup value is set when giving up.
		/// </summary>
		public float giveUpTime = 10;
		#endregion
		
		#region Variables
		private CharacterAttack currentAttack;
		/// <summary>
		/// -1 means no current attack; otherwise an index into both the character's attack list and
		/// lastAttackTimes.
		/// </summary>
		private int currentAttackIndex = -1;
		private CharacterBase currentTarget;
		/// <summary>
		/// Parallel to the character's attack list, holding the time each attack last ended or was
		/// interrupted, or -1 if never; FindBestAttackIndex reads it for cooldowns.
		/// </summary>
		private List<float> lastAttackTimes;
		/// <summary>
		/// -1 until the first cost evaluation, which makes Update run one at once.
		/// </summary>
		private float attackCostCalcTime = -1;
		/// <summary>
		/// Counts RunBestAttack calls this frame; at two further calls are ignored until Update
		/// resets it, so completion callbacks cannot chain new attacks without end.
		/// </summary>
		private int ranBestAttackThisFrame;
		private bool isStunned;
		private float startTime;
		private HandStateHandler currentTargetHandStateHandler;
		/// <summary>
		/// Last cost per attack name, filled only in the editor, shown by both debug views.
		/// </summary>
		private Dictionary<string, float> debugAttackCosts = new Dictionary<string, float>();

		#endregion
		
		#region Methods
		public override void OnEnter()
		{
			startTime = Time.time;
			Character.aiController.isAttacking = true;
			Character.IsBusy = true;
			Character.avatar.SetExpression(ExpressionAnimator.Expression.angry);
			Character.Voice.PlayVoice(CharacterVoices.CharacterVoice.attackStart);
			
			// Rebuilt on each entry with one -1 per attack so indexes match the current attack
			// list.
			lastAttackTimes = new List<float>();
			var attacks = Character.characterData.attacks.Get();
			
			foreach (var attack in attacks)
			{
				lastAttackTimes.Add(-1);
			}

			Character.StartSprint();
			// Flags are cleared before CheckFlee may set one; if it does, the state returns
			// without subscribing to events or taking a target.
			Blackboard.SetValue("noattack", false);
			Blackboard.SetValue("lowHealthFlee", false);
			Blackboard.SetValue("alwaysFlee", false);
			if (CheckFlee()) return;
			
			Character.aiController.Targetter.OnTargetChange += OnTargetterChange;
			Target(Character.aiController.Targetter.CurrentTarget);
			Character.aiController.Targetter.isAware = true;
			
			Character.OnDamageCharacterEvent += OnDamageCharacter;
			Character.OnStunStateChange += OnStunStateChange;
		}

		public override void OnLeave(bool destroyed)
		{
			// On destruction the cleanup is left to OnDestroy.
			if (destroyed) return;
			
			if (currentAttack != null)
			{
				// The cancel's completion callback destroys and clears the attack; the full
				// counter keeps it from choosing a new one while the state is left.
				ranBestAttackThisFrame = 2;
				currentAttack.CancelAttack();
				ranBestAttackThisFrame = 0;
			}
			Character.avatar.DisableLookAt();
			
			// Stops awareness at once rather than through the ten-second timer.
			StopAwareness(currentTarget, false);
			Character.aiController.isAttacking = false;
			Character.IsBusy = false;
			Character.aiController.Targetter.OnTargetChange -= OnTargetterChange;
			Character.aiController.Targetter.isAware = false;
			Character.OnStunStateChange -= OnStunStateChange;
			Character.OnDamageCharacterEvent -= OnDamageCharacter;
		}

		private void OnDamageCharacter(float damage, DamageContext context)
		{
			// Being hit by the current target restarts the give-up timer.
			if(context.attacker == currentTarget) startTime = Time.time;
		}
		
		private void OnStunStateChange(bool isStunned)
		{
			this.isStunned = isStunned;
			// When stunned, an attack that allows it handles the stun itself; when the stun ends
			// and no attack runs or the attack cannot stun-cancel, a new attack is chosen.
			if (currentAttack != null && isStunned)
			{
				if (currentAttack.CanStunCancelAttack())
				{
					currentAttack.OnStunCancelAttack();
				}
			}
			else if (!isStunned && (currentAttack == null || !currentAttack.CanStunCancelAttack()))
			{
				RunBestAttack();
			}
		}

		private void OnTargetterChange(CharacterBase newTarget, CharacterBase oldTarget)
		{
			Target(newTarget);
		}

		public override void DrawStateGizmos()
		{
			Draw.ingame.Label2D(Character.EyePosition, "Attack", Color.red);
		}

		public override void DrawDearDebugger()
		{
			if (currentAttack == null)
			{
				ImGui.Text("Current Attack: None");
			}
			else
			{
				ImGui.Text("Current Attack: " + currentAttack.name);
				ImGui.Indent();
				currentAttack.DrawDearDebugger();
				ImGui.Unindent();
			}
			
			ImGui.Text("Costs:");
			ImGui.Indent();
			foreach (var attackCost in debugAttackCosts)
			{
				ImGui.Text(attackCost.Key + ": " + attackCost.Value);
			}
			ImGui.Unindent();
		}

		private void OnTargetHandStateHandlerChange(HandStateHandler newState)
		{
			// The attack receives both the new and the previous handler before the field is
			// overwritten.
			if(currentAttack != null)currentAttack.OnTargetHandStateHandlerChange(newState, currentTargetHandStateHandler);
			currentTargetHandStateHandler = newState;
		}
		
		/// <summary>
		/// Given to each attack's Init as its completion callback: stamps the cooldown, destroys
		/// the copy and immediately chooses the next attack.
		/// </summary>
		private void OnCharacterAttackComplete()
		{
			lastAttackTimes[currentAttackIndex] = Time.time;
			Destroy(currentAttack);
			currentAttack = null;
			currentAttackIndex = -1;
				
			RunBestAttack();
		}

		public void RunBestAttack()
		{
			// Guards in order: stunned, already two selections this frame, no target, or a running
			// attack that refuses automatic cancelling. The counter is raised before the target
			// check, so targetless calls still count.
			if (isStunned) return;
			if (ranBestAttackThisFrame >= 2) return;
			ranBestAttackThisFrame++;
			if (currentTarget == null) return;
			if (currentAttack != null && !currentAttack.CanAutoCancelAttack()) return;

			int index = FindBestAttackIndex();
			if (index == -1) return;
			// Picking the attack already running leaves it going instead of restarting it.
			if (currentAttackIndex != -1 && currentAttackIndex == index) return;

			if (currentAttack != null)
			{

				// An interrupted attack still starts its cooldown.
				lastAttackTimes[currentAttackIndex] = Time.time;
				currentAttack.CancelAttack();
				Destroy(currentAttack);
			}

			currentAttackIndex = index;
			// A fresh copy of the attack asset is made for each run, so its runtime fields are not
			// written to the shared asset.
			currentAttack = Instantiate(Character.characterData.attacks.Get()[index].attack);
			currentAttack.Init(Character, OnCharacterAttackComplete);
			
			// Null here means the completion callback already ran inside Init and cleared the
			// field.
			if (currentAttack == null)
			{
				Debug.LogError("Attack must not complete in Initiation, do it in the first update call instead");
				return;
			}

			currentAttack.SetTarget(currentTarget);
			currentAttack.OnTargetHandStateHandlerChange(currentTarget?.CurrentHandStateHandler, null);
		}

		public int FindBestAttackIndex()
		{
			// The lowest non-negative cost wins and ties are collected for a random pick; bestCost
			// -1 marks that nothing has been accepted yet.
			float bestCost = -1;
			List<int> bestIndexes = new List<int>();

			List<CharacterAttackContainer> attacks = Character.characterData.attacks.Get();

			if (currentTarget == null) return -1;
			
			for (int i = 0; i < attacks.Count; i++)
			{
				if (currentTarget == null || Character == null)
				{
					if(CharacterAIController.EnableAIDebugging) Debug.LogError(Character.GetVisualName() + " lost target or character");
					return -1;
				}
				
				if (attacks[i] == null) continue;
				
				//Run Chance Check
				if (attacks[i].attack.SupportsChance() && attacks[i].chance < Random.Range(0.0f, 1.0f)) continue;
				
				//Run Cost Check
				
				var cost = attacks[i].attack.GetCost(Character, currentTarget);
				if(Application.isEditor) debugAttackCosts[attacks[i].attack.name] = cost;
				// Attacks on cooldown are not excluded, only made 100 times as costly: cost 2
				// becomes 200, so it wins only when nothing cheaper is left. Negative costs stay
				// negative and are skipped below.
				if (lastAttackTimes[i] != -1 && lastAttackTimes[i] + attacks[i].attack.cooldownTime > Time.time) cost *= 100.0f;
				
				if (cost < 0)
					continue;
				
				// Example with costs 3, 1, 1: index 0 is taken, the first 1 is lower so the list
				// restarts as [1], and the equal second 1 is appended, giving [1, 2].
				if (bestCost == -1 || cost <= bestCost)
				{
					if (bestIndexes.Count != 0 && cost < bestCost)
					{
						bestIndexes = new List<int>();
					}
					bestCost = cost;
					bestIndexes.Add(i);
				}
			}

			if (bestIndexes.Count == 0)
			{
				if(CharacterAIController.EnableAIDebugging) Debug.LogError(Character.GetVisualName() + " cannot find attack");
				return -1;
			}
			// The integer Random.Range excludes its upper bound, so each collected index can be
			// returned.
			return bestIndexes[Random.Range(0, bestIndexes.Count)];
		}
		
		/// <summary>
		/// Cancels the running attack, stops every pending delayed awareness stop and sends its
		/// stop notification at once, then ends awareness of the current target.
		/// </summary>
		public void OnDestroy()
		{
			if (currentAttack != null)
			{
				currentAttack.CancelAttack();
			}
			
			foreach (var coroutine in awarenessCoroutines)
			{
				CoroutineManager.StopACoroutine(coroutine.Value);
				if (coroutine.Key != null)
					coroutine.Key.EnemyTracker.OnEnemyStopAwareness(Character);
			}
			
			StopAwareness(currentTarget, false);
		}
		
		private bool CheckFlee()
		{
			// Health is checked first: below the fraction the balance curve gives for the hero
			// value sets lowHealthFlee; otherwise a hero value at or below the always-run value
			// sets alwaysFlee.
			float healthPart = RPGBalance.Instance.healthRunPercentageHero.Evaluate(Character.characterData.hero.Get());
			
			if (Character.Stats.health.Percentage < healthPart)
			{
				Blackboard.SetValue("lowHealthFlee", true);
				return true;
			}
				
			if (Character.characterData.hero.Get() <= RPGBalance.Instance.heroRunAlwaysValue)
			{
				Blackboard.SetValue("alwaysFlee", true);
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Pending delayed awareness stops per target; starting or stopping a target again cancels
		/// its old timer first.
		/// </summary>
		private Dictionary<CharacterBase, Coroutine> awarenessCoroutines = new Dictionary<CharacterBase, Coroutine>();
		public override void Update()
		{
			if (currentTarget == null)
			{
				Blackboard.SetValue("targetEnemy", null);
				ranBestAttackThisFrame = 0;
				return;
			}

			if(CheckFlee()) return;
			
			// Example: with giveUpDelay 30 and startTime 100, giving up happens once time passes
			// 130, clearing detection and setting giveup to the current time plus giveUpTime.
			if (giveUpDelay > 0 && startTime + giveUpDelay < Time.time)
			{
				Blackboard.SetValue("targetEnemy", null);
				Blackboard.SetValue("detected", false);
				Blackboard.SetValue("giveup", Time.time + giveUpTime);
				ranBestAttackThisFrame = 0;
				return;
			}
			
			yell.Update(Character, currentTarget);
			
			Blackboard.SetValue("detected", true);
			Blackboard.SetValue("detectedPosition", currentTarget.Transform.position);
			
			var attackCostDelay = Character.characterData.Race.attackCostDelay.Get();
			
			// Attack choice runs once per race attack cost delay; between runs only the current
			// attack's Update is driven.
			if (Time.time > attackCostCalcTime + attackCostDelay || attackCostCalcTime == -1)
			{
				attackCostCalcTime = Time.time;
				RunBestAttack();
			}
			
			using (attackUpdateMarker.Auto())
			{
				if(currentAttack != null) currentAttack.Update();
			}
			
			// Reset at the end of the frame so the next frame can choose up to twice again.
			ranBestAttackThisFrame = 0;
		}

		/// <summary>
		/// Text form of what DrawDearDebugger shows: the attack name and its own debug text, then
		/// the cached costs.
		/// </summary>
		public string GetDebugInfo()
		{
			string debugString = "Current Attack: ";
			if (currentAttack != null)
			{
				debugString += currentAttack.name;
				debugString += "\n" + currentAttack.GetDebugInfo();
			}
			else
			{
				debugString += "None";
			}
			
			debugString += "\n Costs:";
			foreach (var attackCost in debugAttackCosts)
			{
				debugString += "\n" + attackCost.Key + ": " + attackCost.Value;
			}
			
			return debugString;
		}

		private void OnTargetChange(CharacterBase oldTarget)
		{
			// Works on currentTarget, which Target still holds as the outgoing target when calling
			// this; it unsubscribes, tells the attack its hand handler is gone and starts the
			// delayed awareness stop.
			if (currentTarget == null) return;
			
			currentTarget.OnDeathEvent -= Target_OnDeath;
			currentTarget.OnHandStateHandlerChange -= OnTargetHandStateHandlerChange;
			if(currentAttack != null)currentAttack.OnTargetHandStateHandlerChange(null, currentTarget.CurrentHandStateHandler);
			StopAwareness(currentTarget, true);
		}

		private void StartAwareness(CharacterBase target)
		{
			if (target == null) return;
			// A pending delayed stop is cancelled so it cannot fire after awareness restarts.
			if (awarenessCoroutines.ContainsKey(target))
			{
				CoroutineManager.StopACoroutine(awarenessCoroutines[target]);
				awarenessCoroutines.Remove(target);
			}
			
			if(!Character.characterData.Race.disableEnemyVisibility.Get()) target.EnemyTracker.OnEnemyStartAwareness(Character);
		}
		
		private void StopAwareness(CharacterBase target, bool timed)
		{
			if (target == null) return;
			
			if (awarenessCoroutines.ContainsKey(target))
			{
				CoroutineManager.StopACoroutine(awarenessCoroutines[target]);
				awarenessCoroutines.Remove(target);
			}

			// Timed stops notify the tracker ten seconds later through a coroutine, others at
			// once; both are skipped when the race turns enemy visibility off.
			if (!Character.characterData.Race.disableEnemyVisibility.Get())
			{
				if(timed)
					awarenessCoroutines[target] = CoroutineManager.RunExternalCoroutine(StopAwarenessTimer(target, 10));
				else
					target.EnemyTracker.OnEnemyStopAwareness(Character);
			}
		}

		private System.Collections.IEnumerator StopAwarenessTimer(CharacterBase target, float time)
		{
			yield return new WaitForSeconds(time);
			target.EnemyTracker.OnEnemyStopAwareness(Character);
		}
		
		private void Target(CharacterBase character)
		{
			// Any retarget, even to the same character, restarts the give-up timer.
			startTime = Time.time;

			if (currentTarget != character)
			{
				OnTargetChange(currentTarget);
			}

			if (currentAttack != null)
			{
				currentAttack.SetTarget(character);
			}

			currentTarget = character;
			Blackboard.SetValue("targetEnemy", character);

			// A null character only clears the target, after the old one has been detached.
			if (character == null) return;
			

			currentTarget.OnHandStateHandlerChange += OnTargetHandStateHandlerChange;
			
			if (currentAttack != null)
			{
				currentAttack.SetTarget(character);
				currentAttack.OnTargetHandStateHandlerChange(currentTarget.CurrentHandStateHandler, null);
			}
			character.OnDeathEvent += Target_OnDeath;
			
			StartAwareness(currentTarget);
			RunBestAttack();
		}

		private void Target_OnDeath(DamageContext context)
		{
			// Clears detection and the running attack; the attack's cooldown is stamped before it
			// is cancelled.
			Blackboard.SetValue("targetEnemy", null);
			Blackboard.SetValue("detected", false);
			if (currentAttack != null)
			{
				lastAttackTimes[currentAttackIndex] = Time.time;
				currentAttack.CancelAttack();
				currentAttack = null;
				currentAttackIndex = -1;
			}

			currentTarget = null;
		}
		#endregion
	}
}
