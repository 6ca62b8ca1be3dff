/*
 * Switches between two scene objects according to one quest's current phase, its state, or a bool
 * variable. Start looks up the quest instance, applies the current result without effects, and
 * subscribes to the change events that the enabled conditions need; OnDestroy removes those
 * subscriptions. When updateSwapInstantly is set, each change event re-evaluates the condition. If
 * the result flipped, the matching visual effect plays at the spawn location.
 */
using Drawing;
using UnityEngine;

namespace Garrato.Questing
{
    public class SimpleQuestSceneObjectSwapper : MonoBehaviour
    {
        [Header("Swapping Transforms")]
        [SerializeField] private Transform enabledTransform;
        [SerializeField] private Transform disabledTransform;

        [Header("Spawn on Instant Swap")]
        [SerializeField] private VisualEffect instantEnabledVisual;
        [SerializeField] private VisualEffect instantDisabledVisual;
        [SerializeField] private Transform spawnLocation;

        [SerializeField] private QuestData quest;
        /// <summary>
        /// When false, events are still subscribed but the swap is applied only once, in Start.
        /// </summary>
        [SerializeField] private bool updateSwapInstantly;

        [Header("Phase Swap")]
        [SerializeField] private bool enablePhaseSwap;
        [SerializeField] private int phaseID;
        [SerializeField] private bool enableIfInPhase;

        [Header("State Swap")]
        [SerializeField] private bool enableStateSwap;
        [SerializeField] private QuestState state;
        [SerializeField] private bool enableIfInState;

        [Header("Bool Variable Swap")]
        [SerializeField] private bool enableBoolVarSwap;
        [SerializeField] private string variableID;
        [SerializeField] private bool enableIfVarTrue;
        [SerializeField] private bool defaultValue;

        private QuestInstance questInstance;



        private Bounds enabledTransformBounds;
        private bool calculatedEnabledTransformBounds;

        private Bounds disabledTransformBounds;
        private bool calculatedDisabledTransformBounds;


        /// <summary>
        /// Result of the last UpdateSwap, used so that effects play only when the result changes;
        /// it starts false.
        /// </summary>
        private bool isEnabled;

        private void Start()
        {
            // If the quest manager has no instance for this quest, an error is logged and nothing
            // is applied or subscribed.
            questInstance = WorldSingleton<QuestManager>.Instance.GetQuestInstance(quest);
            if (questInstance == null)
            {
                Debug.LogError("Quest Instance for Quest " + quest.name + " is null - it must be added to the quest list");
                return;
            }

            // Non-instant, so the initial state is applied without playing effects.
            UpdateSwap(false);


            if (enablePhaseSwap)
                questInstance.OnPhaseChange += OnPhaseChange;
            if (enableStateSwap)
                questInstance.OnStateChange += OnStateChange;
            if (enableBoolVarSwap)
                questInstance.OnVariableChange += OnVariableChange;
        }
        private void OnDestroy()
        {
            if (enablePhaseSwap && questInstance != null)
                questInstance.OnPhaseChange -= OnPhaseChange;

            if (enableStateSwap && questInstance != null)
                questInstance.OnStateChange -= OnStateChange;

            if (enableBoolVarSwap && questInstance != null)
                questInstance.OnVariableChange -= OnVariableChange;
        }

        private void OnVariableChange(string variable)
        {
            // Only changes to the configured variable count here, while phase and state events
            // re-evaluate on any change.
            if (variable == variableID && updateSwapInstantly)
                UpdateSwap(true);
        }
        private void OnPhaseChange(int phase)
        {
            if (updateSwapInstantly)
                UpdateSwap(true);
        }
        private void OnStateChange(QuestState state)
        {
            if (updateSwapInstantly)
                UpdateSwap(true);
        }
        public void UpdateSwap(bool isInstant)
        {
            bool enableSwap = ShouldEnableSwap();

            // Both transforms are optional; the enabled one is shown when the condition holds and
            // the disabled one otherwise.
            if (enabledTransform != null)
                enabledTransform.gameObject.SetActive(enableSwap);
            if (disabledTransform != null)
                disabledTransform.gameObject.SetActive(!enableSwap);

            // An effect needs an instant update, a changed result and a spawn location; a missing
            // effect is skipped.
            if (isInstant && isEnabled != enableSwap)
            {
                if (spawnLocation != null)
                {
                    if (enableSwap)
                    {
                        instantEnabledVisual?.PlayEffect(spawnLocation.transform.position, null);
                    }
                    else
                    {
                        instantDisabledVisual?.PlayEffect(spawnLocation.transform.position, null);
                    }
                }
            }

            isEnabled = enableSwap;
        }

        private bool ShouldEnableSwap()
        {
            // Conditions are checked in the order phase, state, variable, and only the first one
            // enabled is used; with none enabled the swap is off.
            if (questInstance == null)
                return false;
            if (enablePhaseSwap)
            {
                // Example: phaseID 3 with enableIfInPhase false and current phase 2 gives false ==
                // false, so the swap is on; a quest that has not started turns it off whatever the
                // phase.
                if (!questInstance.Started)
                    return false;
                return ((questInstance.GetCurrentPhaseID() == phaseID) == enableIfInPhase);
            }
            else if (enableStateSwap)
            {
                return ((questInstance.GetQuestState() == state) == enableIfInState);
            }
            else if (enableBoolVarSwap)
            {
                // defaultValue is passed as the fallback to GetVariable.
                return (questInstance.GetVariable<bool>(variableID, defaultValue) == enableIfVarTrue);
            }
            return false;
        }
        private Bounds CalculateBounds(Transform transform)
        {
            var meshes = transform.GetComponentsInChildren<MeshFilter>();


            bool exists = false;

            Bounds bounds = new Bounds();

            foreach (var filter in meshes)
            {
                var meshRenderer = filter.gameObject.GetComponent<MeshRenderer>();
                if (meshRenderer == null || !meshRenderer.enabled)
                    continue;

                if (filter?.sharedMesh == null)
                    continue;

                if (!exists)
                {
                    bounds = meshRenderer.bounds;
                    exists = true;
                }
                else
                {
                    bounds.Encapsulate(meshRenderer.bounds);
                }
            }

            return bounds;
        }
    }
}
