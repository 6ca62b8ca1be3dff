/*
 * When a box is destroyed, spawns a reward labelled with a name drawn at random from two
 * comma-separated text resources, and can also spawn NPCs around a point. The name list is static
 * and loaded once on first use, so all boxes share it. Each drawn name is removed from the list,
 * so no name is drawn twice while the list lives.
 */
using System.Collections.Generic;
using Pinwheel.Griffin;
using UnityEngine;

namespace Garrato
{
	public class GiveawayBox : MonoBehaviour
	{
		public GameObject giveawayReward;

		public bool spawnCharacter;
		public CharacterData spawnCharacterData;
		public int characterCount;
		public Transform characterSpawnPoint;
		public float characterRadius;

		private static List<string> names = null;
		private static void EnsureLoaded()
		{
			if(names == null)
			{
				// Twitter names come first, then TikTok names. Each name keeps its source as a
				// suffix.
				names = GetNames("giveaway_twitter", "(Twitter)");
				names.AddRange(GetNames("giveaway_tiktok", "(Tik Tok)"));
			}
		}
		
		private static List<string> GetNames(string filename, string suffix)
		{
			string text = Resources.Load<TextAsset>(filename).text;
			// Entries are split on commas and trimmed, so "a, b" gives "a(Twitter)" and
			// "b(Twitter)". An empty entry becomes the bare suffix.
			string[] list = text.Split(',');

			List<string> names = new List<string>();

			foreach (string name in list)
				names.Add(name.Trim() + suffix);

			return names;
		}

		public void OnDestroyBox()
		{
			EnsureLoaded();
			// Needs at least one name left. With an empty list, Random.Range(0, 0) gives 0 and the
			// index throws.
			int index = UnityEngine.Random.Range(0, names.Count);
			string name = names[index];
			names.RemoveAt(index);
			GameObject reward = Instantiate(giveawayReward);
			reward.transform.position = transform.position;
			reward.GetComponent<GiveawayBoxReward>().Init(name);
			
			if(spawnCharacter)
			{
				for (int i = 0; i < characterCount; i++)
				{
					// Each NPC spawns at level 1 within characterRadius of the spawn point.
					NPCSpawningUtility.SpawnNPCInRadius(spawnCharacterData, new LevelValue(1), characterSpawnPoint.position, characterRadius, NPCSpawningUtility.SpawnPositionType.none);
				}
			}
		}
	}
}
