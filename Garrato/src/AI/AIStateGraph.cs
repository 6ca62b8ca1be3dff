/*
 * Runs a NodeCanvas state machine whose nodes each wrap an AIState asset, cloned per node and
 * driven on behalf of one CharacterAIController. Init must store the controller before CreateState
 * starts the graph on the controller's character. The graph runs in manual update mode, so the
 * caller supplies the ticks, and each node forwards enter, update and leave calls to its clone.
 * Background nodes sit outside the transitions and run from graph start to graph stop. Destroy
 * tears down every node's clone before the graph itself.
 */
using NodeCanvas.Framework;
using NodeCanvas.StateMachines;
using ParadoxNotion.Design;
using UnityEngine;

namespace Garrato.AI {
[CreateAssetMenu(menuName = "Garrato/AI/Package System/Package Stack Graph")]
public class AIStateGraph : FSM {
    [System.NonSerialized]
    public CharacterAIController manager;

    /// <summary>
    /// Limits the nodes that can be added to this graph to AIStateBaseNode subclasses.
    /// </summary>
    public override System.Type baseNodeType {
        get => typeof(AIStateBaseNode);
    }

    public void Init(CharacterAIController manager) {
        this.manager = manager;
    }

    public void CreateState() {
        StartGraph(manager.Character, null, UpdateMode.Manual);
    }

    public void DrawGizmos() {
        (currentState as AIStateNode)?.InstancedState?.DrawGizmos();
    }

    public void Destroy() {
        foreach(var x in GetAllNodesOfType<AIStateNode>()) {
            x.Destroy();
        }

        Destroy(this);
    }
}

public abstract class AIStateBaseNode : FSMState {

}

[Name("Stack State")]
[Description("Executes a specific stack state")]
public class AIStateNode : AIStateBaseNode {
    public AIState stateAsset;

    protected bool isEnabled;
    private AIState instancedState;
    /// <summary>
    /// Clones stateAsset on first access, so each node owns its own copy, and initialises it with
    /// the graph's manager; returns null while no asset is set or before Init has run.
    /// </summary>
    public AIState InstancedState {
        get {
            if(stateAsset == null || StateGraph.manager == null) {
                return null;
            }

            if(instancedState == null) {
                instancedState = Object.Instantiate(stateAsset);
                instancedState.Init(StateGraph.manager);
            }

            return instancedState;
        }
    }

    protected AIStateGraph StateGraph { get => (AIStateGraph)graph; }

    protected override void OnEnter() {
        isEnabled = true;

        if(InstancedState != null) {
            InstancedState.OnEnter();
        }
    }

    public override void OnGraphStoped() {
        isEnabled = false;

        // Only leave if we are not quitting
        // There are issues with leaving the state while reloading the domain. This can fail cleaning the active managed reference
        if(!WorldSingletonManager.IsQuittingOrReloading) {
            if(InstancedState != null) {
                InstancedState.OnLeave(true);
            }
        }
    }

    /// <summary>
    /// isEnabled keeps OnLeave from running twice: once OnGraphStoped or Destroy has left the
    /// state, this call skips it.
    /// </summary>
    protected override void OnExit() {
        if(InstancedState != null && isEnabled) {
            InstancedState.OnLeave(false);
        }

        isEnabled = false;
    }

    protected override void OnUpdate() {
        if(InstancedState != null) {
            InstancedState.Update();
        }
    }

    public void Destroy() {
        if(InstancedState != null) {
            if(isEnabled) {
                InstancedState.OnLeave(true);
            }

            Object.Destroy(InstancedState);
        }
    }
}

[Name("Background Stack State")]
[Description("Run a stack state every update tick")]
[Color("ff64cb")]
public class BackgroundStackStateNode : AIStateNode, IUpdatable {


    public override int maxInConnections { get => 0; }
    public override int maxOutConnections { get => 0; }

    public override bool allowAsPrime { get => false; }

    /// <summary>
    /// Has no connections and can't be the start state, so it is entered when the graph starts,
    /// left through OnExit when the graph stops, and ticked through IUpdatable rather than by
    /// transitions.
    /// </summary>
    public override void OnGraphStarted() {
        OnEnter();
    }

    public override void OnGraphStoped() {
        OnExit();
    }

    void IUpdatable.Update() {
        OnUpdate();
    }
}

public class PackageGraphConnection : Connection {
}
}
