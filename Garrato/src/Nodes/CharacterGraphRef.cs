/*
 * Resolves which character record a graph node or task refers to, based on a serialized selection.
 * The choices are the dialog's NPC agent, the player, a custom record (taken from a wired input
 * port or a serialized reference), or a character quest object. A quest object comes either from
 * the quest the graph belongs to or from a serialized quest asset. Public FlowNode and Task
 * overloads find the owning FlowGraph, classify it with GetGraphType and pass both to private
 * resolvers. The spawn registration methods fan a record's spawn and despawn events out to many
 * callbacks while subscribing to the record only once.
 */
using System;
using System.Reflection;
using UnityEngine;
using NodeCanvas;
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;
using FlowCanvas;
using FlowCanvas.Nodes;
using Garrato.Dialog;
using Garrato.Questing;
using Garrato.RecordSystem;


namespace Garrato.Nodes {
    [System.Serializable]
    public class CharacterGraphRef : GraphRef	{

		/// <summary>
		/// Decides which branch GetRecordReference and GetName take. It defaults to Player unless
		/// the second constructor passes another value.
		/// </summary>
		[SerializeField] [ExposeField] private GlobalCharacterSelection characterSelection = GlobalCharacterSelection.Player;



		/// <summary>
		/// Used only for the QuestObject selection when the graph does not belong to a quest. In
		/// quest graphs the attached quest is searched instead, with the same questObjectID.
		/// </summary>
		[SerializeField] [ExposeField] 
		private QuestData questAsset;
		/// <summary>
		/// Identifier of the quest object, looked up in whichever quest asset is chosen.
		/// </summary>
		[SerializeField] [ExposeField] 
		private int questObjectID;

        /// <summary>
        /// Serialized record used by the Custom selection when no input port was registered.
        /// GetName also falls back to it for its friendly name.
        /// </summary>
        [SerializeField] [ExposeField] [RecordReferenceInfo(typeof(CharacterRecord))]
		private RecordReference characterRecord;

		private FlowNode node;
		/// <summary>
		/// Set by RegisterRecordPort only under the Custom selection. Once set, it takes precedence
		/// over characterRecord in the CharacterRecord property.
		/// </summary>
		private ValueInput<CharacterRecord> recordValueInput;
		private CharacterRecord CharacterRecord
		{
			get
			{
				if (recordValueInput != null)
					return recordValueInput.value;
				return characterRecord.GetRecord() as CharacterRecord;
			}
		}

		/// <summary>
		/// Multicast delegates that hold every callback added through RegisterCharacterSpawn. The
		/// record's events reach them through OnCharacterSpawn and OnCharacterDespawn.
		/// </summary>
		private System.Action<CharacterBase> registeredOnSpawns, registeredOnDespawns;
		/// <summary>
		/// Keeps the interceptors from being subscribed to the record more than once, however many
		/// callbacks are registered.
		/// </summary>
		private bool attachedToSpawning = false;

		public CharacterGraphRef() { }

		public CharacterGraphRef(GlobalCharacterSelection defaultCharacterSelection)
		{
			characterSelection = defaultCharacterSelection;
		}
		/// <summary>
			/// Registers for on character spawn/death events  
			/// </summary>
			public void RegisterCharacterSpawn(FlowNode node, Action<CharacterBase> onSpawn, Action<CharacterBase> onDespawn)
		{
			// Callbacks are stored before the record lookup, so they are kept even when no record
			// resolves yet. They only start firing once some call reaches a record and attaches.
			registeredOnSpawns += onSpawn;
			registeredOnDespawns += onDespawn;
			CharacterRecord record = GetRecord(node);

			if (record == null)
				return;

				//Callback onSpawn if character is already spawned
			if (record.SpawnedCharacter != null && onSpawn != null)
				onSpawn(record.SpawnedCharacter);


			// Only the first registration that finds a record subscribes to it; later callbacks
			// ride on the same subscription through the multicast fields. The subscription stays
			// on the record that was resolved at that moment.
			if (!attachedToSpawning) {
				attachedToSpawning = true;
				record.OnCharacterSpawn += OnCharacterSpawn;
				record.OnCharacterDespawn += OnCharacterDespawn;
			}
		}

		public void UnregisterCharacterSpawn(FlowNode node, Action<CharacterBase> onSpawn, Action<CharacterBase> onDespawn)
		{
			registeredOnSpawns -= onSpawn;
			registeredOnDespawns -= onDespawn;
			CharacterRecord record = GetRecord(node);
			if (record == null)
				return;

			// Detaches only once every spawn and despawn callback has been removed. For example,
			// after two registrations and one unregistration the subscription stays in place.
			if (attachedToSpawning && registeredOnSpawns == null && registeredOnDespawns == null) {
				attachedToSpawning = false;
				record.OnCharacterSpawn -= OnCharacterSpawn;
				record.OnCharacterDespawn -= OnCharacterDespawn;
			}
		}

			//Private interceptors for actions 
		private void OnCharacterSpawn(CharacterBase character)
		{
			if (registeredOnSpawns != null)
				registeredOnSpawns(character);
		}

		private void OnCharacterDespawn(CharacterBase character)
		{
			if (registeredOnDespawns != null)
				registeredOnDespawns(character);
		}




		/// <summary>
		/// Returns null when the record cannot be resolved or no character is spawned for it.
		/// </summary>
		public CharacterBase GetCharacter(FlowNode node)
		{
			return GetRecord(node)?.SpawnedCharacter ?? null;
		}

		public CharacterBase GetCharacter(Task task)
		{
			return GetRecord(task)?.SpawnedCharacter ?? null;
		}

		public string GetName(FlowNode node)
		{
			FlowGraph graph = node.flowGraph;
			return GetName(graph, GetGraphType(graph), false);
		}

		public string GetName(Task task)
		{
			FlowGraph graph = task.ownerSystem as FlowGraph;
			return GetName(graph, GetGraphType(graph), true);
		}

		/// <summary>
		/// Builds a display label without needing play mode. It returns fixed labels for NPC and
		/// Player and the quest object's name for QuestObject. Otherwise it returns the serialized
		/// record's friendly name or the text NULL. Custom reads only the serialized reference
		/// here, never the port. A quest graph without an attached quest also falls through to the
		/// record name.
		/// </summary>
		private string GetName(FlowGraph graph, GraphType type, bool isTask)
		{
			if (characterSelection == GlobalCharacterSelection.DialogNPC)
                {
					return "NPC";
                }else if(characterSelection == GlobalCharacterSelection.Player)
                {
					return "Player";
				}else if(characterSelection == GlobalCharacterSelection.QuestObject && (type & GraphType.quest) != 0)
                {
					QuestData atatchedAsset = GetAttachedQuestData(graph);
					if (atatchedAsset != null)
						return atatchedAsset.GetQuestObject(questObjectID)?.objectName;
				}else if(characterSelection == GlobalCharacterSelection.QuestObject && (type & GraphType.quest) == 0)
                {
					if (questAsset == null)
						return null;
					return questAsset.GetQuestObject(questObjectID)?.objectName;
				}

			if (characterRecord == null) return "NULL";
			return (characterRecord.GetRecord() as CharacterRecord)?.GetFriendlyName() ?? "NULL";
		}

		public CharacterRecord GetRecord(FlowNode node)
		{
			FlowGraph graph = node.flowGraph;
			return GetRecord(graph, GetGraphType(graph), node);
		}

		public CharacterRecord GetRecord(Task task)
		{
			FlowGraph graph = task.ownerSystem as FlowGraph;
			return GetRecord(graph, GetGraphType(graph), task);
		}

		/// <summary>
		/// Resolves the reference first and then its record, so every selection shares the
		/// play-mode check and the branching below.
		/// </summary>
		private CharacterRecord GetRecord(FlowGraph graph, GraphType type, object validationOwner)
		{
			return GetRecordReference(graph, type, validationOwner)?.GetRecord<CharacterRecord>() ?? null;
		}

		public RecordReference GetRecordReference(FlowNode node)
		{
			FlowGraph graph = node.flowGraph;
			return GetRecordReference(graph, GetGraphType(graph), node);
		}

		public RecordReference GetRecordReference(Task task)
		{
			FlowGraph graph = task.ownerSystem as FlowGraph;
			return GetRecordReference(graph, GetGraphType(graph), task);
		}

		private RecordReference GetRecordReference(FlowGraph graph, GraphType type, object validationOwner)
		{
			// Records are resolved only at runtime. Outside play mode every selection returns
			// null.
			if (!Application.isPlaying)
			{
				LogValidation("GetRecordReference can only be run in playmode", validationOwner);
				return null;
			}

			if(characterSelection == GlobalCharacterSelection.DialogNPC)
            {
				// The NPC is the graph's agent, so this works only when the graph runs on a
				// CharacterBase.
				CharacterBase npcChar = graph.agent as CharacterBase;
				if (npcChar == null)
				{
					LogValidation("Cannot get 'Dialog NPC' outside an active dialog graph", validationOwner);
					return null;
				}

				return npcChar.Record.GetReference();
			}else if(characterSelection == GlobalCharacterSelection.Player)
            {
				return PlayerCharacter.instanceRecord?.GetReference();
			}else if(characterSelection == GlobalCharacterSelection.Custom)
            {
				// Goes through the CharacterRecord property, so a wired port value wins over the
				// serialized reference.
				return CharacterRecord?.GetReference();
			}else if(characterSelection == GlobalCharacterSelection.QuestObject && (type & GraphType.quest) != 0)
            {
				QuestData attached = GetAttachedQuestData(graph);
				if (attached == null)
					return null;
				return (attached.GetQuestObject(questObjectID) as CharacterQuestObject)?.CharacterRecordReference;
			}else if(characterSelection == GlobalCharacterSelection.QuestObject && (type & GraphType.quest) == 0)
            {
				if (questAsset == null)
					return null;
				return (questAsset.GetQuestObject(questObjectID) as CharacterQuestObject)?.CharacterRecordReference;
			}

			return null;
		}

		/// <summary>
		/// Must be called while the node registers its ports. It remembers the node and checks by
		/// reflection that fieldName names a field on the node's type. Only under the Custom
		/// selection does it add a value input keyed rec_ plus fieldName, and a Refresh flow input
		/// when refreshEvent is given. Other selections add no ports and return null.
		/// </summary>
		public ValueInput<CharacterRecord> RegisterRecordPort(string fieldName, RaltadexFlowNode node, string name, Action<Flow> refreshEvent = null)
		{
			this.node = node;
			if (Garrato.Reflection.ReflectionCache.GetField(node.GetType(), fieldName) == null)
			{
				Debug.LogError($"Could not register record port: field {fieldName}in node {node.GetType().Name} does not exist");
				return null;
			}

			if(characterSelection == GlobalCharacterSelection.Custom)
            {
				if(refreshEvent != null)
					node.AddFlowInput("Refresh", (f) => { refreshEvent(f); });
				recordValueInput = node.AddValueInput<CharacterRecord>(name, "rec_" + fieldName);

				return recordValueInput;
			}

			return null;
		}
	}
}
