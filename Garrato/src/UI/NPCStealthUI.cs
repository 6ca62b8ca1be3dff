/*
 * Keeps one marker above each spawned character's head showing whether that character is aware of
 * the player, investigating, or neither, and shows the markers only while the player crouches.
 * Start builds a marker for each existing character and follows the character manager's spawn and
 * despawn events to add and remove markers. Update restyles every marker each frame from the
 * player's enemy tracker.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

namespace Garrato.UI
{
	[RequireComponent(typeof(SceneMarkerUI))]
	public class NPCStealthUI : MonoBehaviour
	{
		public SceneMarkerData markerAsset;
		public Sprite awareIcon;
		public Sprite investigatingIcon;
		public Sprite invisibleIcon;
		public Color awareColor = Color.white;
		public Color investigatingColor = Color.white;
		public Color invisibleColor = Color.white;

		private SceneMarkerUI sceneMarkerUI;
		private Dictionary<CharacterBase, SceneMarkerData> sceneMarkerInstances;
		/// <summary>
		/// Cached so OnDestroy can unsubscribe; if Start never ran, it stays null and OnDestroy
		/// returns early.
		/// </summary>
		private CharacterManager characterManager;

		private void Start()
		{
			sceneMarkerUI = GetComponent<SceneMarkerUI>();
			sceneMarkerInstances = new Dictionary<CharacterBase, SceneMarkerData>();

			characterManager = WorldSingleton<CharacterManager>.Instance;
			WorldSingleton<CharacterManager>.Instance.OnSpawn += OnSpawn;
			WorldSingleton<CharacterManager>.Instance.OnDespawn += OnDespawn;

			foreach(var character in WorldSingleton<CharacterManager>.Instance.GetCharacters())
			{
				OnSpawn(character);
			}
		}

		private void OnDestroy()
		{
			if(characterManager == null)
				return;

			characterManager.OnSpawn -= OnSpawn;
			characterManager.OnDespawn -= OnDespawn;
		}

		private void Update()
		{
			var investigatingNPCs = PlayerCharacter.instance.EnemyTracker.investigatingEnemies;
			var awareNPCs = PlayerCharacter.instance.EnemyTracker.awareEnemies;

			foreach(var pair in sceneMarkerInstances)
			{
				// Standing hides every marker for that frame.
				if(!PlayerCharacter.instance.IsCrouching)
				{
					pair.Value.hidden = true;
					continue;
				}

				pair.Value.hidden = false;

				bool aware = awareNPCs.Contains(pair.Key);
				bool investigating = investigatingNPCs.Contains(pair.Key);

				// Aware wins over investigating when a character is in both lists.
				if(aware)
				{
					pair.Value.sprite = awareIcon;
					pair.Value.color = awareColor;
				}
				else if(investigating)
				{
					pair.Value.sprite = investigatingIcon;
					pair.Value.color = investigatingColor;
				}
				else
				{
					pair.Value.sprite = invisibleIcon;
					pair.Value.color = invisibleColor;
				}
			}
		}

		private void OnSpawn(CharacterBase character)
		{
			if(character == null)
				return;

			// Races flagged to disable enemy visibility get no marker, and OnDespawn then finds no
			// entry to remove.
			if(character.characterData.Race.disableEnemyVisibility.Get())
				return;

			SceneMarkerData instance = markerAsset.CreateMarkerInstance();
			
			// Eye height is scaled by the avatar's vertical scale, then the marker's own
			// above-head offset is added; eye height 1.6 at scale 1.25 with offset 0.3 places the
			// marker 2.3 above the character.
			float height = character.characterData.Race.eyeHeight.Get() * character.characterData.Race.avatarScale.Get().y;
			float aboveHead = instance.npcAboveHead;
			instance.SetTarget(character.transform, WorldManager.instance.currentMap.id, new Vector3(0f, height + aboveHead, 0f));
			// Indexer assignment replaces an earlier entry for the same character instead of
			// throwing.
			sceneMarkerInstances[character] = instance;

			sceneMarkerUI.AddMarker(instance);
		}

		private void OnDespawn(CharacterBase character)
		{
			if (character == null)
				return;

			if(sceneMarkerInstances.ContainsKey(character))
			{
				sceneMarkerUI.RemoveMarker(sceneMarkerInstances[character]);
				sceneMarkerInstances.Remove(character);
			}
		}
	}
}
