/*
 * Decides whether an enemy of a given level gets a legendary status effect and, if so, which one
 * and at what enchantment level. GetStatusEffect first rolls a list-wide chance that Remap
 * interpolates linearly between the minimum and maximum chances. It then keeps options whose level
 * range and own chance roll pass, and picks one by cumulative weight.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato {
	[CreateAssetMenu(menuName = "Garrato/Characters/Character Legendary List")]
	public class CharacterLegendaryList : ScriptableObject {
		public int minimumEnemyLevel = 1;
		public int maximumEnemyLevel = 40;
		[Range(0, 1)] public float minimumEnemyLevelChance = 1f;
		[Range(0, 1)] public float maximumEnemyLevelChance = 1f;

		[SerializeField]
		public List<LegendaryOption> options;

		public LeveledStatusEffect GetStatusEffect(int level) {
			if (level < minimumEnemyLevel || level > maximumEnemyLevel) return null;
			// Worked example: level 20 with range 1 to 40 and chances 0.2 to 1.0 remaps to about
			// 0.59, so it returns null whenever Random.value exceeds that.
			if (Remap(level, minimumEnemyLevel, maximumEnemyLevel, minimumEnemyLevelChance, maximumEnemyLevelChance) < Random.value) return null;


			int totalWeight = 0;
			List<LegendaryOption> optionsInRange = new List<LegendaryOption>();
			foreach (var option in options) {
				if (level < option.minimumEnemyLevel || level > option.maximumEnemyLevel) continue;
				if (Remap(level, option.minimumEnemyLevel, option.maximumEnemyLevel, option.minimumEnemyLevelChance, option.maximumEnemyLevelChance) < Random.value) continue;

				optionsInRange.Add(option);
				totalWeight += option.weight;
			}

			// The integer Random.Range excludes its maximum. With weights 3 and 1, choices 0 to 2
			// pick the first option and choice 3 picks the second.
			int choice = Random.Range(0, totalWeight);
			int currentWeightRange = 0;

			foreach (var option in optionsInRange) {
				currentWeightRange += option.weight;

				if (currentWeightRange > choice) {
					if (option.statusEffect == null) return null;

					// With level 20, range 1 to 40 and enchantment levels 1 to 3, Remap gives
					// about 1.97, which rounds to 2.
					int enchantmentLevel = Mathf.RoundToInt(Remap(level, option.minimumEnemyLevel, option.maximumEnemyLevel, option.minimumEnchantmentLevel, option.maximumEnchantmentLevel));

					return new LeveledStatusEffect(option.statusEffect, enchantmentLevel, -1);
				}
			}
			return null;
		}

		public static float Remap(float value, float from1, float to1, float from2, float to2) {
			return ((value - from1) / (to1 - from1)) * (to2 - from2) + from2;
		}

		[System.Serializable]
		public class LegendaryOption {
			public StatusEffectData statusEffect;
			public int weight;
			[Space]
			public int minimumEnchantmentLevel = 1;
			public int maximumEnchantmentLevel = 3;
			public int minimumEnemyLevel = 1;
			public int maximumEnemyLevel = 40;
			[Range(0, 1)] public float minimumEnemyLevelChance = 1f;
			[Range(0, 1)] public float maximumEnemyLevelChance = 1f;
		}
	}
}
