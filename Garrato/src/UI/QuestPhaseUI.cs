/*
 * Builds the text for a quest phase and one row per visible objective. QuestPhaseUI.Init sets the
 * phase caption, destroys the existing rows, then instantiates the objective prefab for each
 * non-hidden objective. Each row's QuestObjectiveUI gets a running index and the state looked up
 * by the objective's position in the phase. QuestObjectiveUI.Init composes the row text and, once
 * the objective has failed or succeeded, shows the matching icon.
 */
using Garrato.Questing;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
    public class QuestObjectiveUI : MonoBehaviour
    {
        [SerializeField] private TMP_Text infoText;
        [SerializeField] private Image statusImage;
        [SerializeField] private Sprite successSprite;
        [SerializeField] private Sprite failureSprite;
        [SerializeField] private bool slashOnComplete = true;

        public void Init(int index, QuestObjective objective, QuestPhase phase, QuestState state)
        {
            string infoData = "";
            // When the phase's singleObjectiveRequired is set, every shown row after the first is
            // prefixed "OR ", giving rows such as "Find the key" and "OR Break the door".
            if (phase.singleObjectiveRequired && index > 0)
            {
                infoData = "OR ";
            }

            // objectiveInfo takes precedence over objectiveName whenever it is non-empty.
            if (string.IsNullOrEmpty(objective.objectiveInfo))
            {
                infoData += objective.objectiveName;
            }
            else
            {
                infoData += objective.objectiveInfo;
            }


            if (objective.type == QuestObjective.ObjectiveType.Optional) infoData += " (Optional)";

            //If quest finished, display state
            if (state != QuestState.failed && state != QuestState.succeeded)
            {
                // Objectives that have neither failed nor succeeded show no status icon.
                statusImage.gameObject.SetActive(false);
            }
            else
            {
                statusImage.gameObject.SetActive(true);
                statusImage.sprite = (state == QuestState.failed) ? failureSprite : successSprite;
                // Finished objectives are also struck through with the TextMeshPro <s> tag unless
                // slashOnComplete is off.
                if (slashOnComplete)
                    infoData = "<s>" + infoData + "</s>";
                
            }

            infoText.text = infoData;
        }
    }

    public class QuestPhaseUI : MonoBehaviour
    {
        [SerializeField] private GameObject objectivePrefab;
        [SerializeField] private TMP_Text infoText;
        [SerializeField] private Transform objectiveList;

        public void Init(QuestInstance instance, QuestPhase phase)
        {
            if (string.IsNullOrEmpty(phase.phaseInfo))
            {
                infoText.text = phase.phaseName;
            }
            else
            {
                infoText.text = phase.phaseInfo;
            }

            // Destroy takes effect at the end of the frame, so the child count and indices stay
            // stable while this loop runs.
            for (int i = 0; i < objectiveList.childCount; i++)
            {
                Destroy(objectiveList.GetChild(i).gameObject);
            }

            int index = 0;
            foreach (var objective in phase.questObjectives)
            {
                // index counts only shown rows, so the "OR " prefix follows visible order. The
                // state lookup instead uses the objective's position in the full list, hidden
                // objectives included.
                if (objective.type != QuestObjective.ObjectiveType.Hidden)
                {
                    GameObject objectiveObject = Instantiate(objectivePrefab);
                    // Assigning parent keeps the world transform, so localScale is reset to one
                    // afterwards.
                    objectiveObject.transform.parent = objectiveList;
                    objectiveObject.transform.localScale = Vector3.one;
                    QuestState state = instance.GetObjectiveState(phase, phase.questObjectives.IndexOf(objective));
                    objectiveObject.GetComponent<QuestObjectiveUI>().Init(index, objective, phase, state);
                    index++;
                }
            }
        }
    }
}
