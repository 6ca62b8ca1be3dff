/*
 * Serializable snapshot of one character for saving. It groups the saved state of inventory,
 * equipment, relationships, quick slots and vital stats with flags and counters. The vital stats
 * use CharMaxedStatValue states, and the attribute and skill fields hold the "id,value;" strings
 * from CharStatList.SaveState.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Garrato.RecordSystem;
using Garrato;
using Garrato.Item;

[Serializable]
public class CharacterBaseState {
	public ParameterizedObjectState characterDataParameter;
	public Inventory.InventoryState inventoryState;

	public List<CharacterEquippedSlots.EquippedItemState> equippedItems;
	
	public Dictionary<string, BlackboardWrapper.BlackboardValueState> blackboardState;

	public CharacterRelationshipController.CharacterRelationshipControllerState relationshipState;

	public bool isDead;
	public int level;
	public int money;
	public int experiencePoints;
	public int savedLevelUps;

	public bool isSwimming;
	public bool isCrouching;
	public bool isRunning;

	public List<StatusEffectState> appliedEffects;
	public CharacterInstanceData instanceData;

	public QuickSlotController.QuickSlotState quickslotState;

	public List<string> traits;
	
	public CharMaxedStatValue.CharMaxedStatValueState healthState;
	public CharMaxedStatValue.CharMaxedStatValueState staminaState;
	public CharMaxedStatValue.CharMaxedStatValueState manaState;
	public CharMaxedStatValue.CharMaxedStatValueState breathState;

	public string attributesState;
	public string skillsState;

	/// <summary>
	/// The base version builds nothing and returns null.
	/// </summary>
	public virtual GameObject RecordConstruct(CharacterRecord record, SaveReason reason, CharacterData characterDataOverride = null) {return null;}
}
