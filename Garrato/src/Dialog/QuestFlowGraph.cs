using UnityEngine;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using FlowCanvas;
using Garrato.Utility;
using Garrato.Nodes;
using Garrato.Questing;

namespace Garrato.Dialog
{
    [CreateAssetMenu(menuName = "Garrato/Quest/" + MENU_NAME)]
    public class QuestFlowGraph : RaltadexFlowGraph, IQuestOwnedGraph
    {
        const string MENU_NAME = "Quest Flow Graph";

#if UNITY_EDITOR
        protected override void OnVariableInspector(IBlackboard blackboard)
        {
            GUILayout.Label("Owning Record: " + (blackboard as BlackboardWrapper)?.owningRecord.RecordName);

            GUILayout.Label("Onwing Instance: " + (owningQuestInstance?.itemInstanceID.Instance ?? 0));

            base.OnVariableInspector(blackboard);
        }
#endif

        [SerializeField]
        private QuestData attachedQuest;

        public QuestData AttachedQuest
        {
            get => attachedQuest;
            set => attachedQuest = value;
        }

        [SerializeField]
        private float updateTime = -1;
        private Coroutine updateCoroutine;

        QuestInstance owningQuestInstance;

        BlackboardWrapper questBlackboard;

        public void InitiateQuestGraph()
        {
            questBlackboard = new BlackboardWrapper();

            StartGraph(null, questBlackboard.blackboard, Graph.UpdateMode.NormalUpdate);
        }

        protected override void OnGraphObjectDestroy()
        {
            base.OnGraphObjectDestroy();
            CoroutineManager.StopACoroutine(updateCoroutine);
        }
    }
}
