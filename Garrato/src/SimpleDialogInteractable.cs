/*
 * Lets a scene object without a character offer dialog. Its dialog graphs go to a LazyGraphRunner
 * created in Start, and interaction queries are answered by whether a topic or greeting exists.
 * Graphs added before Start are queued in lists and passed on when the runner is created; later
 * ones go straight to the runner. Interacting forces all dialog graphs to run and, for a player,
 * opens their dialog instances.
 */
using System.Collections.Generic;
using Garrato;
using Garrato.Dialog;
using Garrato.Nodes;
using UnityEngine;

/// <summary>
/// Simple Dialog Interactable is a simple class for when building an NPC-less dialog system for interactable objects.
/// </summary>
public class SimpleDialogInteractable : MonoBehaviour, IInteractable, IDialogOwner {

    public bool enableInteraction = true;
    public InteractionOutlineColor interactionColor = InteractionOutlineColor.white;
    public List<DialogFlowGraph> dialogs;
    public SphereBounds focusArea = new SphereBounds(new Vector3(0, 0, 0), 2);
    public string dialogName;
    public string interactableText;

    public MeshRenderer meshRenderer;

    private BlackboardWrapper blackboard = new BlackboardWrapper();
    private LazyGraphRunner graphRunner;
        
    private void Start() {
        // Looks for the outline renderer on this object first, then on its children.
        if (meshRenderer == null) {
            meshRenderer = GetComponent<MeshRenderer>();
        }
        if (meshRenderer == null) {
            meshRenderer = GetComponentInChildren<MeshRenderer>();
        }
        
        graphRunner = new LazyGraphRunner();
            
        graphRunner.Init(this);
            
        foreach (DialogFlowGraph dialogGraph in dialogs) {
            CharacterGraphContainer charDialogEvent = new CharacterGraphContainer();
            charDialogEvent.graph = dialogGraph;
            graphRunner.AddGraphAsset(charDialogEvent, null);
        }
            
        foreach (var dialogGraph in containerDialogs) {
            graphRunner.AddGraphAsset(dialogGraph, null);
        }
    }

    private void OnDestroy() {
        // The null check covers an object destroyed before Start created the runner.
        graphRunner?.Destroy();
    }

    private void OnDrawGizmosSelected() {
        Gizmos.color = Color.yellow;
        // The focus center is a local offset added to the world position, ignoring rotation and
        // scale; DialogFocusArea uses the same sum.
        Gizmos.DrawWireSphere(focusArea.center + transform.position, focusArea.radius);
    }

    public void AddDialogGraph(DialogFlowGraph graph) {
        if (graphRunner == null) {
            // Before Start the graph is only queued. After Start it goes to the runner and is not
            // added to dialogs.
            dialogs.Add(graph);
            return;
        }
        
        CharacterGraphContainer charDialogEvent = new CharacterGraphContainer();
        charDialogEvent.graph = graph;
        
        graphRunner.AddGraphAsset(charDialogEvent, null);
    }

    /// <summary>
    /// Initialized at construction, so it is ready both for early AddDialogGraph calls and for
    /// Start.
    /// </summary>
    private List<CharacterGraphContainer> containerDialogs = new List<CharacterGraphContainer>();
    public void AddDialogGraph(CharacterGraphContainer graph) {
        if (graphRunner == null) {
            containerDialogs.Add(graph);
            return;
        }
        
        graphRunner.AddGraphAsset(graph, null);
    }

    /// <summary>
    /// Sets whether the dialog can be started.
    /// </summary>
    void IDialogOwner.SetDialogActive(bool active) {}

    SphereBounds IDialogOwner.DialogFocusArea => new SphereBounds(focusArea.center + transform.position, focusArea.radius);
    string IDialogOwner.DialogName => dialogName;
    Component IDialogOwner.Owner => this;
    NodeCanvas.Framework.IBlackboard IDialogOwner.Blackboard => blackboard.blackboard;

    InteractionBaseData IInteractable.GetBaseInteractionData(CharacterBase interactor) {
        // Enabled is always true here, whatever enableInteraction holds; that toggle only affects
        // GetInteractionData.
        return new InteractionBaseData() {
            enabled = true,
            name = dialogName,
            outlineRenderer = meshRenderer
        };
    }

    InteractionData IInteractable.GetInteractionData(CharacterBase interactor) {
        var interactionData = new InteractionData();
        // Needs the runner created in Start, and requires both a topic or greeting and the
        // enableInteraction toggle.
        interactionData.enabled = graphRunner.DialogTopicOrGreetingExists(true) && enableInteraction;
        interactionData.value = interactableText;

        interactionData.onInteract += (CharacterBase inter) => {
            graphRunner.ForceAllGraphsRunning(typeof(DialogFlowGraph));

            // The as-cast together with Unity's object truth test passes only for a live
            // PlayerCharacter. Other interactors still cause the graphs to run above.
            if (inter as PlayerCharacter) {
                ((PlayerCharacter)inter).OpenDialogInstances(this, graphRunner.RunningDialogGraphs);
            }
        };
            
        return interactionData;
    }

    InteractionData IInteractable.GetAltInteractionData(CharacterBase interactor) {
        // Returns a fresh InteractionData with nothing set, so no alternate interaction is
        // configured.
        return new InteractionData();
    }

    GameObject IInteractable.GameObject => gameObject;
}
