/*
 * Quest journal. QuestUI lists quests from QuestManager's QuestOrder as QuestSlotUI rows, from the
 * last index down. It keeps only quests that have ever started, are not hidden, and are in
 * progress or not, depending on the tab. Each rebuild clears and recreates the rows keyed by their
 * QuestOrder index, then picks the highlighted quest and shows it in SelectedQuestUI. Hovering a
 * row calls back into QuestUI to highlight that quest, and pressing it toggles whether a started
 * quest is QuestManager's active quest. SelectedQuestUI shows the quest's name, its state and its
 * current phase through a QuestPhaseUI.
 */
using System;
using System.Collections.Generic;
using Garrato.Questing;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Garrato.UI
{
    public class QuestSlotUI : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler
    {
        [SerializeField] private TMPro.TMP_Text questNameText;
        [SerializeField] private Sprite hoveredSprite;
        [SerializeField] private Image backgroundImage;
        [Header("Active Quest")] [SerializeField]
        private Sprite activeQuestSprite;

        [SerializeField] private Sprite inactiveQuestSprite;
        [SerializeField] private Image activeImage;
        [SerializeField] private List<RaltadexAudioClip> toggleActiveQuestSounds;
        /// <summary>
        /// This quest's position in QuestManager.QuestOrder, passed back through onClick.
        /// </summary>
        private int index;

        private QuestInstance quest;
        private Action<int> onClick;
        /// <summary>
        /// Background sprite captured in Init, before any hover changes it.
        /// </summary>
        Sprite defaultSprite;

        public void Init(int index, QuestInstance quest, Action<int> onClick)
        {
            this.index = index;
            this.quest = quest;
            this.onClick = onClick;
            questNameText.text = quest.questData.questName;
            defaultSprite = backgroundImage.sprite;
        }

        /// <summary>
        /// Each frame, a started quest shows activeQuestSprite if it is QuestManager's active quest
        /// and inactiveQuestSprite otherwise. The image is disabled when the chosen sprite is
        /// unassigned or the quest is not started.
        /// </summary>
        private void Update()
        {
            if (quest.GetQuestState() == QuestState.started)
            {
                activeImage.enabled = true;
                activeImage.sprite = QuestManager.Instance.ActiveQuest == quest.questData
                    ? activeQuestSprite
                    : inactiveQuestSprite;
                if (activeImage.sprite == null)
                {
                    activeImage.enabled = false;
                }
            }
            else
            {
                activeImage.enabled = false;
            }
        }

        public void ForceHovered()
        {
            backgroundImage.sprite = hoveredSprite;
        }

        public void OnPointerEnter(PointerEventData ped)
        {
            onClick?.Invoke(index);
            backgroundImage.sprite = defaultSprite;
        }

        public void OnPointerDown(PointerEventData ped)
        {
            // The sound plays on every press, but the active quest only changes for started
            // quests: pressing the active one clears it, and pressing any other makes it active.
            SoundManager.PlayAudio(toggleActiveQuestSounds, MixerGroup.ui);
            if (quest.GetQuestState() == QuestState.started)
            {
                if (QuestManager.Instance.ActiveQuest == quest.questData)
                {
                    QuestManager.Instance.ActiveQuest = null;
                }
                else
                {
                    QuestManager.Instance.ActiveQuest = quest.questData;
                }
            }
        }
    }

    public class QuestUI : MonoBehaviour
    {
        [SerializeField] private GameObject slotPrefab;
        [SerializeField] private Transform slotList;

        [SerializeField] private SelectedQuestUI selectedQuestUI;
        /// <summary>
        /// QuestOrder index of the highlighted quest, or -1 for none; it is kept across enables, so
        /// the same quest can stay highlighted.
        /// </summary>
        private int hoveredQuest = -1;
        private bool isShowingCompleted;
        /// <summary>
        /// Rows from the latest rebuild keyed by QuestOrder index, so only the indices currently
        /// listed are present.
        /// </summary>
        private Dictionary<int, QuestSlotUI> createdSlots;

        public Action<QuestInstance> OnQuestClickEvent;

        public void OnQuestTypeTabClick(int index)
        {
            // Tab 1 lists quests that are not in progress; any other tab index lists started ones.
            this.isShowingCompleted = index == 1;
            Rebuild();
        }

        void OnEnable()
        {
            Rebuild();
            // Rebuild has already run TryUpdateHoveredQuest, so this finds the slot of the kept or
            // newly chosen quest, if it is listed.
            if (createdSlots.ContainsKey(hoveredQuest))
            {
                createdSlots[hoveredQuest].ForceHovered();
            }
        }

        /// <summary>
        /// Keeps hoveredQuest if it is within QuestOrder and its started state matches the tab.
        /// Otherwise it scans from the last index down for the first quest Rebuild would list. For
        /// example, on the in-progress tab with quest 4 now succeeded, it moves to the
        /// highest-index visible started quest.
        /// </summary>
        void TryUpdateHoveredQuest()
        {
            bool resetHoveredQuest = false;
            if (hoveredQuest == -1)
            {
                resetHoveredQuest = true;
            }
            else if (hoveredQuest >= QuestManager.Instance.QuestOrder.Count)
            {
                resetHoveredQuest = true;
            }
            else if ((QuestManager.Instance.GetQuestInstance(QuestManager.Instance.QuestOrder[hoveredQuest], true)
                          .GetQuestState() == QuestState.started) == isShowingCompleted)
            {
                resetHoveredQuest = true;
            }

            if (resetHoveredQuest)
            {
                hoveredQuest = -1;
                for (int i = QuestManager.Instance.QuestOrder.Count - 1; i >= 0; i--)
                {
                    QuestInstance quest =
                        QuestManager.Instance.GetQuestInstance(QuestManager.Instance.QuestOrder[i], true);
                    if (!quest.questData.hideInQuestUI && quest.HasEverStarted && (quest.GetQuestState() ==
                            QuestState.started) != isShowingCompleted)
                    {
                        hoveredQuest = i;
                        break;
                    }
                }
            }

            // With nothing to show, the detail panel is hidden. Otherwise the chosen quest is
            // shown and OnQuestClickEvent fires for it, as a hover would.
            if (hoveredQuest == -1)
            {
                selectedQuestUI.SetQuest(null);
            }
            else
            {
                QuestInstance result =
                    QuestManager.Instance.GetQuestInstance(QuestManager.Instance.QuestOrder[hoveredQuest],
                        true);
                selectedQuestUI.SetQuest(result);
                OnQuestClickEvent?.Invoke(result);
            }
        }

        private void Rebuild()
        {
            // Created on the first rebuild, whether OnEnable or OnQuestTypeTabClick calls first.
            if (createdSlots == null)
            {
                createdSlots = new Dictionary<int, QuestSlotUI>();
            }

            createdSlots.Clear();

            // Destroy is deferred to the end of the frame, so removing children by index in this
            // loop still reaches every child.
            for (int i = 0; i < slotList.childCount; i++)
            {
                Destroy(slotList.GetChild(i).gameObject);
            }

            // Going from the last index down lists later quests first, in the same order as the
            // fallback scan in TryUpdateHoveredQuest.
            for (int i = QuestManager.Instance.QuestOrder.Count - 1; i >= 0; i--)
            {
                QuestInstance quest = QuestManager.Instance.GetQuestInstance(QuestManager.Instance.QuestOrder[i], true);
                if (!quest.questData.hideInQuestUI && quest.HasEverStarted && (quest.GetQuestState() ==
                        QuestState.started) != isShowingCompleted)
                {
                    GameObject slot = Instantiate(slotPrefab);
                    slot.transform.parent = slotList;
                    slot.transform.localScale = Vector3.one;
                    // The slot's key and callback argument is the QuestOrder index, not its row
                    // position.
                    slot.GetComponent<QuestSlotUI>().Init(i, quest, OnQuestSelect);
                    createdSlots.Add(i, slot.GetComponent<QuestSlotUI>());
                }
            }

            TryUpdateHoveredQuest();
        }

        /// <summary>
        /// index is the QuestOrder index a slot received in Rebuild; it becomes the highlighted
        /// quest, which is shown and reported through OnQuestClickEvent.
        /// </summary>
        private void OnQuestSelect(int index)
        {
            hoveredQuest = index;
            QuestInstance quest = QuestManager.Instance.GetQuestInstance(QuestManager.Instance.QuestOrder[index], true);
            selectedQuestUI.SetQuest(quest);
            createdSlots[index].ForceHovered();
            OnQuestClickEvent?.Invoke(quest);
        }
    }

    public class SelectedQuestUI : MonoBehaviour
    {
        [SerializeField] private TMPro.TMP_Text questName;
        [SerializeField] private TMPro.TMP_Text questStateName;
        [SerializeField] private GameObject phasePrefab;
        [SerializeField] private Transform phaseTransform;

        public GameObject activeButton;
        public QuestInstance currentQuest;

        /// <summary>
        /// Maps a state to its label; any state other than the three named ones reads "UnStarted".
        /// </summary>
        string GetState(QuestState state)
        {
            if (state == QuestState.failed) return "Failed";
            if (state == QuestState.succeeded) return "Succeeded";
            if (state == QuestState.started) return "In Progress";
            return "UnStarted";
        }

        /// <summary>
        /// A null quest hides the whole panel. Otherwise the panel is shown and refilled: old phase
        /// rows are destroyed and one row is created for the current phase, if GetPhase finds it.
        /// </summary>
        public void SetQuest(QuestInstance quest)
        {
            this.currentQuest = quest;
            if (quest == null)
            {
                gameObject.SetActive(false);
                return;
            }

            gameObject.SetActive(true);
            questName.text = quest.questData.questName;
            questStateName.text = GetState((quest.GetQuestState()));

            //remove child components
            for (int i = 0; i < phaseTransform.childCount; i++)
            {
                Destroy(phaseTransform.GetChild(i).gameObject);
            }

            QuestPhase phase = quest.questData.GetPhase((quest.GetCurrentPhaseID()));
            if (phase != null)
            {
                GameObject phaseUI = Instantiate(phasePrefab);
                phaseUI.transform.parent = phaseTransform;
                phaseUI.transform.localScale = Vector3.one;
                phaseUI.GetComponent<QuestPhaseUI>().Init(quest, phase);
            }
        }
    }
}
