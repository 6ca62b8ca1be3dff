/*
 * Runs the quest system on its own, without loading a scene. StartWorld resets the player loop and
 * static state, puts fresh quest assets in a lookup table, builds one inactive object holding
 * GarratoGame, its GUI and HUD and a WorldManager, adds a QuestManager, and inits the
 * StaticSaveComponent it finds. Saves are written and read through Odin serialization with
 * LookupTableRefResolver, so SaveToBytes and LoadFromBytes must both use it. Restoring a save
 * means calling StartWorld again, then Load. MakeQuest gives every quest phases 10 and 20, each
 * with one objective (11 and 21).
 */
using System.Collections.Generic;
using DomainReloadHelper;
using Garrato.Questing;
using Garrato.UI;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Garrato.Tests
{
    public class QuestTests
    {
        /// <summary>A fresh process: new quest assets in the lookup table, the game's HUD open, the quest manager initialised.</summary>
        private static StaticSaveComponent StartWorld(params string[] questIDs)
        {
            // Resetting first is what lets a second StartWorld in the same test act as a new
            // process.
            PlayerLoop.Reset();
            DomainReloadHandler.Reload();
            BuiltLookupTable table = ScriptableObject.CreateInstance<BuiltLookupTable>();
            foreach (string id in questIDs)
            {
                // The GUID is the ID plus "-guid", so "rats" becomes "rats-guid". GUIDs and assets
                // are added in step, so equal indexes pair up.
                table.guids.Add(id + "-guid");
                table.assets.Add(MakeQuest(id));
            }

            GameObject ui = new GameObject("ui");
            // The object is made inactive before components are added, so in Unity their Awake
            // waits until it becomes active.
            ui.SetActive(false);
            GarratoGame.instance = ui.AddComponent<GarratoGame>();
            GarratoGame.instance.gameUI = ui.AddComponent<GameGUIManager>();
            GarratoGame.instance.gameUI.hudLayer = ui.AddComponent<GameHUD>();
            GarratoGame.instance.gameUI.hudLayer.isOpen = true;
            WorldManager.instance = ui.AddComponent<WorldManager>();

            new GameObject("managers").AddComponent<QuestManager>();
            // StartWorld adds no StaticSaveComponent itself; it takes the one found in the scene.
            StaticSaveComponent save = Object.FindObjectOfType<StaticSaveComponent>();
            // Init comes before returning. Each test then calls Create or Load on the result.
            save.Init();
            return save;
        }

        /// <summary>Writes the object's save the way save files are written, quest assets by lookup-table GUID.</summary>
        internal static byte[] SaveToBytes(StaticSaveComponent save)
        {
            SerializationContext context = new SerializationContext { StringReferenceResolver = new LookupTableRefResolver() };
            // Saved with SaveReason.SaveFile. Quest assets are written as lookup-table GUIDs
            // through the resolver.
            return SerializationUtility.SerializeValue(save.Save(SaveReason.SaveFile), DataFormat.Binary, context);
        }

        internal static ObjectSave LoadFromBytes(byte[] bytes)
        {
            DeserializationContext context = new DeserializationContext { StringReferenceResolver = new LookupTableRefResolver() };
            // Uses the same resolver so that GUIDs turn back into the assets of the current table.
            return SerializationUtility.DeserializeValue<ObjectSave>(bytes, DataFormat.Binary, context);
        }

        internal static QuestData MakeQuest(string id)
        {
            QuestData quest = ScriptableObject.CreateInstance<QuestData>();
            quest.questID = id;
            quest.questName = id;
            quest.disableInStageMode = false;
            quest.requiredCharacters = new List<QuestData.RequiredCharacter>();
            foreach (int phaseID in new[] { 10, 20 })
            {
                QuestPhase phase = new QuestPhase(phaseID);
                // The objective ID is the phase ID plus 1, so phase 10 gets objective 11, with
                // attachedObjectID -1.
                phase.questObjectives.Add(new QuestObjective(phaseID + 1) { attachedObjectID = -1 });
                quest.phases.Add(phase);
            }
            return quest;
        }

        [Fact]
        public void AStartedQuestMovesThroughPhasesAndIsRestoredFromItsSave()
        {
            StaticSaveComponent save = StartWorld("rats");
            save.Create();
            QuestManager manager = QuestManager.Instance;
            QuestData quest = manager.QuestDatas[0];
            List<string> events = new List<string>();
            manager.OnQuestStart += q => events.Add("start " + q.questData.questID);
            manager.OnQuestPhaseInfoChange += (q, phaseID) => events.Add("phase " + phaseID);
            QuestInstance instance = quest.GetInstance();
            Assert.Equal(QuestState.unstarted, instance.GetQuestState());

            instance.SetQuestState(QuestState.started);
            // A single SetQuestState(started) raises the quest start and then phase 10, in that
            // order.
            Assert.Equal(new[] { "start rats", "phase 10" }, events);
            Assert.Equal(QuestState.started, instance.GetObjectiveState(quest.phases[0], 0));
            Assert.Same(quest, manager.ActiveQuest);
            instance.SetCurrentPhaseID(20);
            instance.SetVariable("rats killed", 4);
            // Phase ID 20 is the second phase, so its index is 1.
            Assert.Equal(1, instance.GetCurrentPhaseIndex());

            byte[] saved = SaveToBytes(save);
            // The new world holds a new quest asset, which is why the quest is read again below.
            save = StartWorld("rats");
            save.Load(LoadFromBytes(saved), SaveReason.Loading);
            quest = QuestManager.Instance.QuestDatas[0];

            QuestInstance loaded = QuestManager.Instance.GetQuestInstance("rats");
            // Loading makes a new instance that carries the saved state, variables and order.
            Assert.NotSame(instance, loaded);
            Assert.Equal(QuestState.started, loaded.GetQuestState());
            Assert.True(loaded.HasEverStarted);
            Assert.Equal(20, loaded.GetCurrentPhaseID());
            Assert.Equal(4, loaded.GetVariable<int>("rats killed"));
            Assert.Equal(QuestState.started, loaded.GetObjectiveState(quest.phases[1], 0));
            Assert.Equal(new[] { "rats" }, QuestManager.Instance.QuestOrder);
            Assert.Same(quest, QuestManager.Instance.ActiveQuest);
        }

        [Fact]
        public void AFailedObjectiveCanFailTheQuestAndEndedQuestsStayEnded()
        {
            StartWorld("rats").Create();
            QuestManager manager = QuestManager.Instance;
            QuestData quest = manager.QuestDatas[0];
            // Failing this objective is set to fail the whole quest.
            quest.phases[0].questObjectives[0].failQuestOnObjectiveFail = true;
            int fails = 0, successes = 0;
            manager.OnQuestPhaseInfoChange += (q, phaseID) => { };
            manager.OnQuestFail += q => fails++;
            manager.OnQuestSuccess += q => successes++;
            QuestInstance instance = quest.GetInstance();
            // Setting the phase index alone starts the quest, as the next line checks.
            instance.SetCurrentPhaseIndex(0);
            Assert.Equal(QuestState.started, instance.GetQuestState());

            instance.SetObjectiveState(quest.phases[0], 0, QuestState.failed);
            Assert.Equal(QuestState.failed, instance.GetQuestState());
            Assert.Null(manager.ActiveQuest);
            // Once the quest has failed, neither success nor a restart changes its state. One fail
            // is counted and no success.
            instance.SetQuestState(QuestState.succeeded);
            instance.SetQuestState(QuestState.started);
            Assert.Equal(QuestState.failed, instance.GetQuestState());
            Assert.Equal(1, fails);
            Assert.Equal(0, successes);
        }

        [Fact]
        public void LoadingDropsEntriesOfQuestsThatNoLongerExist()
        {
            StaticSaveComponent save = StartWorld("rats", "wolves");
            save.Create();
            QuestManager.Instance.OnQuestPhaseInfoChange += (q, phaseID) => { };
            // Both quests are started, wolves first, so both are in the save.
            QuestManager.Instance.GetQuestInstance("wolves").SetQuestState(QuestState.started);
            QuestManager.Instance.GetQuestInstance("rats").SetQuestState(QuestState.started);
            byte[] saved = SaveToBytes(save);

            // The new world has no wolves asset.
            save = StartWorld("rats");
            save.Load(LoadFromBytes(saved), SaveReason.Loading);
            // The wolves entry is dropped from the order on load, and GetQuestInstance returns
            // null for it, as it does for an unknown ID.
            Assert.Equal(new[] { "rats" }, QuestManager.Instance.QuestOrder);
            Assert.Equal(QuestState.started, QuestManager.Instance.GetQuestInstance("rats").GetQuestState());
            Assert.Null(QuestManager.Instance.GetQuestInstance("wolves"));
            Assert.Null(QuestManager.Instance.GetQuestInstance(" "));
        }
    }
}
