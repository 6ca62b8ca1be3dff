/*
 * Tracks the run-time progress of one quest defined by a QuestData: its overall state, current
 * phase, per-objective states, named variables, manually removed objective markers and an
 * instantiated flow graph. CreateState sets up a fresh run and LoadState rebuilds one from a
 * QuestSaveState. Both set Loading while they initialize objects, phases and events and start the
 * flow graph, which keeps journal entries, UI alerts and active-quest changes from firing during
 * setup. SetQuestState, SetCurrentPhaseIndex and SetObjectiveState call into each other and raise
 * this class's events. SaveState packs the same data back up.
 */
using Garrato.Dialog;
using Garrato.RecordSystem;
using Garrato.UI;
using NodeCanvas.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Garrato.Questing {
	public class QuestInstance
	{
		#region fields

		public QuestData questData;

		/// <summary>
		/// Keyed by QuestVariable.friendlyID, filled with defaults from questData. SetVariable can
		/// also add keys that questData does not declare.
		/// </summary>
		Dictionary<string, object> variables;

		/// <summary>
		/// Indexed as [phase index][objective index], in the same order as questData.phases and
		/// each phase's questObjectives, so the two lookups in GetObjectiveState and
		/// SetObjectiveState line up.
		/// </summary>
		List<List<QuestState>> objectiveStates;

		List<ManuallyRemovedQuestObjectiveMarker> manuallyRemovedQuestObjectiveMarkers;

		QuestState state;

		bool hasEverStarted = false;

		/// <summary>
		/// -1 means no phase is active. SetCurrentPhaseIndex and GetCurrentPhaseID both treat -1
		/// this way.
		/// </summary>
		int currentPhaseIndex = -1;

		QuestFlowGraph flowGraphInstance = null;
		#endregion

		#region properties

		/// <summary>
		/// True only while CreateState or LoadState runs. Phase start and quest state code check it
		/// to skip journal entries, phase info alerts and ActiveQuest changes.
		/// </summary>
		public bool Loading { get; private set; }

		public bool Started {
			get {
				return state == QuestState.started;
			}
			// Moves only from unstarted to started. It sets the field directly, so unlike
			// SetQuestState it raises no event, starts no phase and leaves hasEverStarted
			// unchanged.
			set {
				if (state == QuestState.unstarted) {
					state = QuestState.started;
				}
			}
		}

		public bool HasEverStarted {
			get {
				return hasEverStarted;
			}
		}

		public QuestFlowGraph FlowGraphInstance {
			get {
				return flowGraphInstance;
			}
		}
		#endregion

		#region events
		public event Action<QuestState> OnStateChange;

		public event Action<QuestObjective, QuestState> OnObjectiveStateChange;

		public event Action<int> OnPhaseChange;

		public event Action<string> OnVariableChange;
		#endregion

		#region constructors

		public QuestInstance(QuestData questData)
		{
			this.questData = questData;

			currentPhaseIndex = -1;
			state = QuestState.unstarted;
			variables = new Dictionary<string, object>();
			// Later entries with the same friendlyID overwrite earlier ones because the indexer is
			// used instead of Add.
			foreach (QuestVariable variable in questData.variables)
			{
				variables[variable.friendlyID] = variable.defaultValue;
			}
			// Builds one list per phase with one unstarted entry per objective. For example,
			// phases with 2 and 3 objectives give [[u,u],[u,u,u]].
			objectiveStates = new List<List<QuestState>>();
			for (int i = 0; i < questData.phases.Count; i++)
			{
				objectiveStates.Add(new List<QuestState>());
				for (int j = 0; j < questData.phases[i].questObjectives.Count; j++)
				{
					objectiveStates[i].Add(QuestState.unstarted);
				}
			}

			manuallyRemovedQuestObjectiveMarkers = new List<ManuallyRemovedQuestObjectiveMarker>();
		}
		#endregion

		#region functions
		/// <summary>
		/// Duplicates are not checked, so marking the same pair twice adds two entries. The lookup
		/// below only needs one match.
		/// </summary>
		public void MarkObjectiveMarkerAsManuallyRemoved(int phaseID, int objectiveID) {
			manuallyRemovedQuestObjectiveMarkers.Add(new ManuallyRemovedQuestObjectiveMarker() {
				phaseID = phaseID,
				objectiveID = objectiveID
			});
		}
		public bool IsObjectiveMarkerManuallyRemoved(int phaseID, int objectiveID) {
			return manuallyRemovedQuestObjectiveMarkers.FirstOrDefault(m => m.phaseID == phaseID && m.objectiveID == objectiveID) != null;
		}
		//After all data for a quest has been loaded, you can check the required characters and subscribe to deaths.
		public void Initiate() {
			// Each closure keeps its requiredCharacter and forwards that character's requirement
			// type to OnRequiredCharacterDeath. If the record cannot be resolved, nothing is
			// subscribed for that character.
			foreach (var requiredCharacter in questData.requiredCharacters) {
				var recordRef = requiredCharacter.characterRecord;
				var record = recordRef.GetRecord<NPCRecord>();
				if (record != null) {
					record.OnCharacterDeath += (character, context) => {
						OnRequiredCharacterDeath(requiredCharacter.type, character, context);
					};
				}
			}

			// Removing the handler before adding it keeps a repeated Initiate from registering
			// OnEditorSave twice.
			Graph.OnEditorSave -= OnEditorSave;
			Graph.OnEditorSave += OnEditorSave;
		}

		public void Update() {
			for (int i = 0; i < questData.objects.Count; i++) {
				questData.objects[i].Update();
			}
		}

		public void Destroy() {
			if (flowGraphInstance != null) {
				flowGraphInstance.Stop();
				GameObject.Destroy(flowGraphInstance);
			}

			Graph.OnEditorSave -= OnEditorSave;
		}

		/// <summary>
		/// The graph asset is copied and not run directly, so each quest instance has its own
		/// blackboard. Saved blackboard values are applied after ApplyVariables so that loaded
		/// values override the configured ones.
		/// </summary>
		void StartupFlowGraph(Dictionary<string, BlackboardWrapper.BlackboardValueState> blackboardSaveState) {
			if (questData.flowGraph.graph != null) {
				flowGraphInstance = GameObject.Instantiate(questData.flowGraph.graph);
				questData.flowGraph.ApplyVariables(flowGraphInstance);
				if (blackboardSaveState != null) {
					BlackboardWrapper.LoadBlackboardState(blackboardSaveState, flowGraphInstance.blackboard);
				}

				// A failure in the graph's own setup is logged and not rethrown, so CreateState
				// and LoadState still reach the line that clears Loading.
				try {
					flowGraphInstance.InitiateQuestGraph();
				} catch (Exception ex) {
					Debug.LogError(ex.Message + "\n\n" + ex.StackTrace);
				}
			}
		}

		/// <summary>
		/// Runs for every graph saved in the editor and ignores the ones that are not this quest's
		/// source graph. The rebuilt instance starts from the asset's values, with no saved
		/// blackboard state applied.
		/// </summary>
		void OnEditorSave(Graph graph) {
			if (questData.flowGraph.graph != graph) {
				return;
			}
			Debug.Log("Reloading instances of graph " + graph.name);
			flowGraphInstance.Stop();
			GameObject.Destroy(flowGraphInstance);
			flowGraphInstance = GameObject.Instantiate(questData.flowGraph.graph);
			questData.flowGraph.ApplyVariables(flowGraphInstance);
			flowGraphInstance.InitiateQuestGraph();
		}

		public void CreateState() {
			Loading = true;

			// Objects are initialized before phases start, and phase 0 is entered last, so a
			// phase's start logic can use already initialized objects.
			foreach (var objective in questData.objects) {
				objective.Initialize(this);
			}
			foreach (var phase in questData.phases) {
				phase.Initiate(this);
			}
			foreach (var evt in questData.events) {
				evt.Initiate();
			}

			// Entering phase 0 also moves an unstarted quest to started through
			// SetCurrentPhaseIndex. Without autoStartQuest the quest stays unstarted with index
			// -1.
			if (questData.autoStartQuest) {
				SetCurrentPhaseIndex(0);
			}
            StartupFlowGraph(null);

			Loading = false;
		}

		#region save states
		public void LoadState(QuestSaveState saveState) {
			Loading = true;

			state = saveState.state;
			hasEverStarted = saveState.started;
			// A null in the save becomes an empty collection, and declared variables missing from
			// the save are then filled with their defaults below. For example, a variable added to
			// the quest after the save was made gets its defaultValue.
			variables = saveState.variables ?? new Dictionary<string, object>();
			manuallyRemovedQuestObjectiveMarkers = saveState.manuallyRemovedMarkers ?? new List<ManuallyRemovedQuestObjectiveMarker>();

			foreach (QuestVariable variable in questData.variables)
			{
				if (!variables.ContainsKey(variable.friendlyID))
				{
					variables[variable.friendlyID] = variable.defaultValue;
				}
			}
			// Saved object state is looked up by objectID. Objects that have no entry keep
			// whatever Initialize gave them.
			foreach (var objective in questData.objects) {
				objective.Initialize(this);

				if (saveState.savedObjectStates != null &&
					saveState.savedObjectStates.ContainsKey(objective.objectID))
				{
					objective.LoadState(saveState.savedObjectStates[objective.objectID]);
				}
			}
			foreach (var phase in questData.phases) {
				phase.Initiate(this);
			}
			foreach (var evt in questData.events) {
				evt.Initiate();
			}

			// Resetting to -1 first makes SetCurrentPhaseIndex treat the saved phase as new, so
			// its start logic runs and no end logic runs for the old index. If the saved index is
			// -1, the early return in SetCurrentPhaseIndex leaves no phase active.
			currentPhaseIndex = -1;
			SetCurrentPhaseIndex(saveState.currentPhaseIndex);

			// Saved phases past the current phase count are dropped. Phases added since the save
			// keep their fresh unstarted lists, because only indexes below objectiveStates.Count
			// are replaced.
			for (int i = 0; i < saveState.objectiveStates.Count; i++)
			{
				if (i < objectiveStates.Count)
				{
					objectiveStates[i] = saveState.objectiveStates[i];

					questData.phases[i].LoadObjectiveStates(saveState.objectiveStates[i], this);
				}
			}
            StartupFlowGraph(saveState.flowGraphVariables);

			Loading = false;
		}

		/// <summary>
		/// The save holds the same list and dictionary objects that this instance keeps using, so
		/// the states, variables and marker list it returns are not separate snapshots.
		/// </summary>
		public QuestSaveState SaveState() {
			var saveState = new QuestSaveState();

			saveState.objectiveStates = objectiveStates;
			saveState.state = state;
			saveState.currentPhaseIndex = currentPhaseIndex;
			saveState.variables = variables;
			saveState.started = hasEverStarted;
			saveState.manuallyRemovedMarkers = manuallyRemovedQuestObjectiveMarkers;


			if (FlowGraphInstance != null) {
				saveState.flowGraphVariables = BlackboardWrapper.SaveBlackboardState(FlowGraphInstance.blackboard);
			}

			//SAVE GO STATES
			foreach (var objective in questData.objects) {
				var state = objective.SaveState();
				if (state != null) {
					if (saveState.savedObjectStates == null) {
						saveState.savedObjectStates = new Dictionary<int, object>();
					}
					saveState.savedObjectStates[objective.objectID] = state;
				}
			}

			return saveState;
		}
		#endregion

		/// <summary>
		/// The new index is stored before SetQuestState runs, so when an unstarted quest starts
		/// here, the index is no longer -1 and SetQuestState does not call back in to enter phase 0
		/// a second time.
		/// </summary>
		public void SetCurrentPhaseIndex(int index) {
			if (currentPhaseIndex == index) return;

			int previousIndex = currentPhaseIndex;
			currentPhaseIndex = index;
			if (previousIndex != -1) {
				OnPhaseEnd(questData.phases[previousIndex]);
			}

			if (state == QuestState.unstarted) {
				SetQuestState(QuestState.started);
			}
			// An index at or past the phase count only logs an error. The index is still stored
			// and OnPhaseChange still fires with it.
			if (questData.phases.Count > index) {
				OnPhaseStart(questData.phases[index]);
			} else {
				Debug.LogError("Trying to start phase " + index + " while quest '" + questData.questName + "' only has a total of " + questData.phases.Count + " phases");
			}
			OnPhaseChange?.Invoke(index);

			
			if (!Loading && !questData.hideInQuestUI && state == QuestState.started && questData != QuestManager.Instance.ActiveQuest) {
				QuestManager.Instance.ActiveQuest = questData;
			}
		}

		public int GetCurrentPhaseIndex() {
			return currentPhaseIndex;
		}

		/// <summary>
		/// Whatever index GetPhaseIndex returns is passed straight on, with the same range handling
		/// as above.
		/// </summary>
		public void SetCurrentPhaseID(int id) {
			int index = questData.GetPhaseIndex(id);
			SetCurrentPhaseIndex(index);
		}

		public int GetCurrentPhaseID() {
			if (currentPhaseIndex == -1) return -1;

			return questData.phases[currentPhaseIndex].phaseID;
		}

		/// <summary>
		/// Succeeded and failed are final: once reached, later calls return before any event,
		/// reward or journal entry.
		/// </summary>
		public void SetQuestState(QuestState state, string journalEntry = null) {
			if (state == this.state) return;
			if (this.state == QuestState.failed || this.state == QuestState.succeeded) return;

			AnalyticsUtil.SubmitDesignEvent("QuestStateChange",
				new string[] { questData.questID, state.ToString() });

			this.state = state;
			OnStateChange?.Invoke(state);

			//Maintain scroll order
			QuestManager.Instance.TryAddQuestToOrder(questData.questID);

			var ui = GarratoGame.instance.gameUI;
			// Quest start, success and failure alerts go through QuestManager only when the HUD
			// layer is open and the quest does not hide alerts.
			bool showUI = ui != null && ui.hudLayer.isOpen && !questData.hideUIAlerts;
			if (state == QuestState.started) {
				hasEverStarted = true;
				if (showUI) {
					QuestManager.Instance.OnQuestStart?.Invoke(this);
				}
			}

			// Starting the quest with no phase active enters phase 0. This is how manual starts
			// without autoStartQuest reach their first phase.
			if (state == QuestState.started && currentPhaseIndex == -1) {
				SetCurrentPhaseIndex(0);
			}

			if (state == QuestState.succeeded) {
				if (questData.rewardMoney > 0) {
					PlayerCharacter.instance.AddMoney(questData.rewardMoney);
					MessagingSystem.SendLegacyMessage(new InventoryChangeMessage().AddGold(questData.rewardMoney));
					SoundManager.PlayAudio(GarratoMasterData.Instance.goldChangeSound, MixerGroup.ui);
				}
				if (questData.rewardExperience > 0) {
					PlayerCharacter.instance.Stats.AddExperiencePoints(questData.rewardExperience);
				}

				// An explicit journalEntry wins, then the quest's simple success entry if it is
				// not blank, and otherwise null. AddJournalEntry ignores a null entry.
				string entry = journalEntry != null ? journalEntry : !string.IsNullOrWhiteSpace(questData.simpleOnSucceedJournalEntry) ? questData.simpleOnSucceedJournalEntry : null;

				if (showUI) {
					QuestManager.Instance.OnQuestSuccess?.Invoke(this);
				}

				// The journal alert flag is the opposite of showUI, so the entry only shows its
				// own alert when the success alert was not raised.
				AddJournalEntry(entry, !showUI);
			}
			if (state == QuestState.failed) {
				string entry = journalEntry != null ? journalEntry : !string.IsNullOrWhiteSpace(questData.simpleOnFailureJournalEntry) ? questData.simpleOnFailureJournalEntry : null;

				if (showUI) {
					QuestManager.Instance.OnQuestFail?.Invoke(this);
				}

				AddJournalEntry(entry, !showUI);
			}

			// Ending the quest runs the current phase's end logic. currentPhaseIndex stays
			// unchanged, so GetCurrentPhaseID still reports the last phase.
			if (state == QuestState.succeeded || state == QuestState.failed) {
				if (currentPhaseIndex != -1) {
					OnPhaseEnd(questData.phases[currentPhaseIndex]);
				}

				if (!Loading && !questData.hideInQuestUI && questData == QuestManager.Instance.ActiveQuest) {
					QuestManager.Instance.ActiveQuest = null;
				}
			}

			if (!Loading && !questData.hideInQuestUI && state == QuestState.started && questData != QuestManager.Instance.ActiveQuest) {
				QuestManager.Instance.ActiveQuest = questData;
			}
		}

		public QuestState GetQuestState() {
			return state;
		}

		/// <summary>
		/// If the phase is not in questData.phases, IndexOf gives -1 and the list indexer throws.
		/// </summary>
		public QuestState GetObjectiveState(QuestPhase phase, int objectiveIndex) {
			int phaseIndex = questData.phases.IndexOf(phase);
			return objectiveStates[phaseIndex][objectiveIndex];
		}

		public QuestState GetObjectiveState(QuestObjective objective) {
			int phaseIndex = questData.phases.IndexOf(objective.owningPhase);
			int objectiveIndex = objective.owningPhase.questObjectives.IndexOf(objective);

			return objectiveStates[phaseIndex][objectiveIndex];
		}

		public void SetObjectiveState(QuestPhase phase, int objectiveIndex, QuestState state, bool allowOtherStateChange = true) {
			SetObjectiveState(phase.questObjectives[objectiveIndex], state, allowOtherStateChange);
		}

		/// <summary>
		/// Start and end hooks run only for the transitions unstarted to started (and only while
		/// the quest is active) and started to succeeded or failed. The new state is stored and
		/// OnStateSet and the event fire for every call, even when the state is unchanged.
		/// </summary>
		public void SetObjectiveState(QuestObjective objective, QuestState state, bool allowOtherStateChange = true) {
			bool questHasEnded = this.state == QuestState.succeeded || this.state == QuestState.failed;

			int phaseIndex = questData.phases.IndexOf(objective.owningPhase);
			int objectiveIndex = objective.owningPhase.questObjectives.IndexOf(objective);

			if (objectiveStates[phaseIndex][objectiveIndex] == QuestState.unstarted &&
				state == QuestState.started &&
				!questHasEnded) {
				objective.OnObjectiveStart(this);
			} else if (objectiveStates[phaseIndex][objectiveIndex] == QuestState.started) {
				if (state == QuestState.succeeded || state == QuestState.failed) {
					objective.OnObjectiveEnd(this, state == QuestState.succeeded, allowOtherStateChange);
				}
			}

			objectiveStates[phaseIndex][objectiveIndex] = state;
			objective.OnStateSet(state, allowOtherStateChange);
			OnObjectiveStateChange?.Invoke(objective, state);
		}

		/// <summary>
		/// All three texts pass through ConvertJournalEntry, which returns null for an empty quest
		/// subname. The entry is dated with the current world date.
		/// </summary>
		public void AddJournalEntry(string entry, bool showInUI) {
			if (string.IsNullOrWhiteSpace(entry)) {
				return;
			}
			string convQuestName = ConvertJournalEntry(questData.questName);
			string convEntry = ConvertJournalEntry(entry);
			string questSubname = ConvertJournalEntry(questData.questSubname);

			WorldDate date = new WorldDate(TimeManager.Instance.currentDate);

			QuestManager.Instance.AddJournalEntry(new JournalEntry(questData.questID, questSubname, convQuestName, convEntry, date), !questData.hideUIAlerts && showInUI);
		}

		void OnPhaseStart(QuestPhase phase) {
			phase.OnPhaseStart(this);

			// Phase journal entries are skipped while loading, so restoring a save does not repeat
			// them.
			if (phase.journalEntry != "" && !Loading) {
				AddJournalEntry(phase.journalEntry, false);
			}

			if (!Loading && GarratoGame.instance.gameUI != null && !questData.hideUIAlerts) {
				QuestManager.Instance.OnQuestPhaseInfoChange(this, phase.phaseID);
			}
		}

		void OnPhaseEnd(QuestPhase phase) {
			phase.OnPhaseEnd(this);
		}
		#endregion

		#region vars
		public object GetVariable(string id) {
			if (variables.ContainsKey(id))
			{
				return variables[id];
			}
			return null;
		}
		/// <summary>
		/// A stored value of another type logs an error and returns default(T). A missing id
		/// returns default(T) silently.
		/// </summary>
		public T GetVariable<T>(string id) {
			if (variables.ContainsKey(id))
			{
				if (variables[id] is T)
				{
					return (T)variables[id];
				}
				else
				{
					Debug.LogError("Trying to get quest variable of type " + typeof(T).Name + " and of ID " + id);
					return default(T);
				}
			}
			return default(T);
		}

		public object GetVariable(string id, object defaultValue)
		{
			if (variables.ContainsKey(id))
			{
				return variables[id];
			}
			return defaultValue;
		}

		public T GetVariable<T>(string id, T defaultValue) {
			if (variables.ContainsKey(id))
			{
				if (variables[id] is T)
				{
					return (T)variables[id];
				}
				else
				{
					Debug.LogError("Trying to get quest variable of type " + typeof(T).Name + " and of ID " + id);
					return defaultValue;
				}
			}
			return defaultValue;
		}
		/// <summary>
		/// An existing id fires OnVariableChange only when the stored object is a different
		/// reference. A new id is added and always fires it.
		/// </summary>
		public void SetVariable(string id, object value)
		{
			if (variables.ContainsKey(id))
			{
				object prevVal = variables[id];
				variables[id] = value;

				if (prevVal != value)
				{
					OnVariableChange?.Invoke(id);
				}
			}
			else
			{
				variables.Add(id, value);
				OnVariableChange?.Invoke(id);
			}
		}

		public List<string> GetVariableNames() {
			List<string> newList = new List<string>();
			foreach (var kvp in variables) {
				newList.Add(kvp.Key);
			}
			return newList;
		}
		#endregion
		/// <summary>
		/// Each "[npc_N]" token is replaced with the first name of the character record behind
		/// object N. For example, "Talk to [npc_3]" uses object 3's character once its record has
		/// instanced data. Objects that cannot be resolved leave their token in place, and color
		/// codes are applied last.
		/// </summary>
		public string ConvertJournalEntry(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return null;
			}
			//Replace the quest object ids with the real character name
			for (int i = 0; i < questData.objects.Count; i++)
			{
				if (questData.objects[i] is CharacterQuestObject npc)
				{
					var recordRef = npc.CharacterRecordReference;
					var record = recordRef.GetRecord<CharacterRecord>();
					if (record != null && record.InstancedCharacterData != null)
					{
						text = text.Replace("[npc_" + questData.objects[i].objectID + "]", record.InstancedCharacterData.FirstCharName);
					}
				}
			}

			text = GarratoMasterData.Instance.ApplyColorCodes(text);

			return text;
		}

		/// <summary>
		/// Rebuilds the phase index, state, variables and objective states as the constructor does.
		/// hasEverStarted, the removed marker list and the flow graph instance are kept, and only
		/// the graph's blackboard is reset to the asset's values.
		/// </summary>
		public void Reset()
		{
			currentPhaseIndex = -1;
			state = QuestState.unstarted;
			variables = new Dictionary<string, object>();
			foreach (QuestVariable variable in questData.variables)
			{
				variables[variable.friendlyID] = variable.defaultValue;
			}
			objectiveStates = new List<List<QuestState>>();
			for (int i = 0; i < questData.phases.Count; i++)
			{
				objectiveStates.Add(new List<QuestState>());
				for (int j = 0; j < questData.phases[i].questObjectives.Count; j++)
				{
					objectiveStates[i].Add(QuestState.unstarted);
				}
			}

			//Reset the flow graph
			if (FlowGraphInstance != null)
			{
				BlackboardWrapper.ClearBlackboardValues(FlowGraphInstance.blackboard);
				BlackboardWrapper.CopyBlackboardValues(questData.flowGraph.graph.blackboard, FlowGraphInstance.blackboard);
			}
		}

		/// <summary>
		/// AfterStarted characters only matter once the quest has left unstarted, and BeforeStarted
		/// ones only before it starts. Any other type fails an active quest whenever the character
		/// dies.
		/// </summary>
		void OnRequiredCharacterDeath(QuestData.RequiredCharacterType type, CharacterBase character, DamageContext context) {
			if (type == QuestData.RequiredCharacterType.AfterStarted && state == QuestState.unstarted) return;
			if (type == QuestData.RequiredCharacterType.BeforeStarted && state == QuestState.started) return;
			if (state == QuestState.failed || state == QuestState.succeeded) return;

			SetQuestState(QuestState.failed);
		}

		#region structs
		public class ManuallyRemovedQuestObjectiveMarker {
			public int phaseID;
			public int objectiveID;
		}
		#endregion
	}
}
