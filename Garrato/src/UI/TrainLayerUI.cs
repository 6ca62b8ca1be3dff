/*
 * Runs a pausing training screen. Open stores the trainer, the stats on offer and a close
 * callback, opens the layer and builds one TrainItemUI row per stat. Picking a row starts a
 * coroutine that fades to black, raises the stat by one, moves the gold from player to trainer,
 * rebuilds the rows and fades back. Escape is blocked during the fade, and on close the callback
 * learns whether anything was trained.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Garrato.UI;

namespace Garrato.UI
{
	public class TrainLayerUI : LayerUI
	{
		[SerializeField]
		private GameObject trainPrefab;

		[SerializeField]
		private Transform trainList;

		[SerializeField]
		private float fadeSpeed;

		[SerializeField]
		private float waitTime;

		private CharacterBase currentTrainer;
		private List<StatType> currentStats;

		private System.Action<bool> currentOnClose;
		private bool hasTrained = false;

		private bool isFading = false;

		public void Open(CharacterBase trainer, List<StatType> stats, System.Action<bool> onClose)
		{
			currentTrainer = trainer;
			currentStats = stats;
			currentOnClose = onClose;
			hasTrained = false;

			Manager.OpenLayer(this, false);

			UpdateListing();
		}

		/// <summary>
		/// The generic open path only logs an error; the layer must be opened with Open so the
		/// trainer and stats are set.
		/// </summary>
		public override void OpenLayer()
		{
			Debug.LogError("Open Duel Inventory using Open(Inventory playerInv, Inventory externalInv)");
		}

		private void OnTrainSelected(StatType stat)
		{
			// Clicks during a fade are dropped, so one training cannot overlap another.
			if (isFading)
			{
				return;
			}

			StartCoroutine(TrainSelectedCoroutine(stat));
		}

		IEnumerator TrainSelectedCoroutine(StatType stat)
		{
			hasTrained = true;
			// The cost is read before the stat is raised, so the player pays the price that was
			// shown.
			int cost = GetTrainingCost(stat, PlayerCharacter.instance);

			isFading = true;
			GarratoGame.instance.gameUI.FadeInToBlack(fadeSpeed);
			// Realtime waits ignore time scale, so this runs while the game is paused. For
			// example, fadeSpeed 2 and waitTime 0.5 wait 1 second.
			yield return new WaitForSecondsRealtime((1f / fadeSpeed) + waitTime);

			if (stat.isAttribute)
			{
				PlayerCharacter.instance.Stats.attributes.GetStat(stat.id).BaseValue += 1;
			}
			else
			{
				PlayerCharacter.instance.Stats.skills.GetStat(stat.id).BaseValue += 1;
			}

			PlayerCharacter.instance.RemoveMoney(cost);
			currentTrainer.AddMoney(cost);

			// The list is rebuilt while the screen is black, after the gold moves, so the new
			// prices, levels and affordable rows show when it fades out.
			UpdateListing();

			GarratoGame.instance.gameUI.FadeOutFromBlack(fadeSpeed);
			yield return new WaitForSecondsRealtime(1f / fadeSpeed);
			isFading = false;
		}

		private void UpdateListing()
		{
			// Destroy is deferred, so childCount stays fixed while every old row is removed.
			for (int i = 0; i < trainList.childCount; i++)
			{
				Destroy(trainList.GetChild(i).gameObject);
			}

			foreach (StatType stat in currentStats)
			{
				TrainItemUI trainItemUI = Instantiate(trainPrefab).GetComponent<TrainItemUI>();
				trainItemUI.gameObject.transform.SetParent(trainList, false);
				trainItemUI.Init(stat, currentTrainer, () => OnTrainSelected(stat));
			}
		}

		public static int GetTrainingLevel(StatType stat, CharacterBase character)
		{
			if (stat.isAttribute)
			{
				return (int)character.Stats.attributes.GetStat(stat.id).BaseValue + 1;
			}
			else
			{
				return (int)character.Stats.skills.GetStat(stat.id).BaseValue + 1;
			}
		}

		public static int GetTrainingCost(StatType stat, CharacterBase character)
		{
			int level = GetTrainingLevel(stat, character);

			if (stat.isAttribute)
			{
				// The curve is sampled at the target level and rounded up, so a value of 12.2
				// costs 13 gold.
				return Mathf.CeilToInt(RPGBalance.Instance.trainingAttributeCostPerLevel.Evaluate(level));
			}
			else
			{
				return Mathf.CeilToInt(RPGBalance.Instance.trainingSkillCostPerLevel.Evaluate(level));
			}
		}

		public override void OnClose(bool hidden)
		{
			currentOnClose?.Invoke(hasTrained);
		}

		public override bool AllowEscape()
		{
			return !isFading;
		}

		public override KeyboundLayerType AllowLayerSwitchKeys()
		{
			return KeyboundLayerType.AllowNone;
		}

		public override bool EnableBlurEffect()
		{
			return true;
		}

		public override PauseType PausesGame()
		{
			return PauseType.Pause;
		}
	}
}
