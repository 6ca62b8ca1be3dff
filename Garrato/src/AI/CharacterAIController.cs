/*
 * Runs one non-player character's AI by combining three package stacks (idle, background,
 * override), an instanced state graph and a targetter. Init builds these only when the character
 * data names a state graph. After that, CreateState fills the stacks from enabled packages, or
 * LoadState restores them from a saved snapshot. Each Update ticks the targetter, then the
 * override stack, then the graph only while no override package is current, then the background
 * stack. Dialog events stop navigation and run a separate dialog state that takes over Update
 * while it exists, and SaveNavigationState and LoadNavigationState form a pause and restore pair
 * for the navigator.
 */
using Garrato.Dialog;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using NodeCanvas.Framework;
using Unity.Profiling;
using ImGuiNET;

namespace Garrato.AI
{
    [ScanClassForReload]
    public class CharacterAIController
    {
        public EventStack<bool> CanBeTargeted { get; protected set; } = new EventStack<bool>();
        public EventStack<bool> CanTargetOthers { get; protected set; } = new EventStack<bool>();

        [ClearOnReload]
        public static bool EnableAIDebugging;
        /// <summary>
        /// When RunStack on this returns true, Update skips the whole AI tick.
        /// </summary>
        public EventStack<bool> disabledModifier = new EventStack<bool>();
        static readonly ProfilerMarker targeterMarker = new ProfilerMarker("AI Targeter");
        
        public bool isAttacking, isFleeing;
        /// <summary>
        /// Snapshot of the three package stacks only; the graph has no saved part and is rebuilt by
        /// LoadState.
        /// </summary>
        public class CharacterAIManagerState
        {
            public PackageStack.PackageStackSaveState idleStackState, backgroundStackState, overrideStackState;
        }
        public AIStateGraph GraphInstance { get; private set; }
        public BlackboardWrapper BlackboardWrapper { get; private set; }
        public NonPlayerCharacter Character { get; private set; }
        public AIState DialogState { get; private set; }
        public PackageStack IdleStack { get; private set; }
        public PackageStack BackgroundStack { get; private set; }
        public PackageStack OverrideStack { get; private set; }
        public AITargetter Targetter { get; private set; }

        /// <summary>
        /// Navigator values captured by SaveNavigationState and written back by
        /// LoadNavigationState.
        /// </summary>
        bool pauseIsStoppedState;
        bool pauseUpdateRotation;
        Vector3 pausePositionState;
        /// <summary>
        /// navigationIsSaved makes the first capture win until a load clears it, and stackPaused
        /// keeps OnPause and OnUnPause of the current idle package in pairs.
        /// </summary>
        bool navigationIsSaved;
        bool stackPaused;


        /// <summary>
        /// With no state graph this returns early, leaving stacks, graph and targetter null;
        /// CreateState, Update, Destroy and the debug drawers dereference them without checks, so
        /// they need a character that passed this point.
        /// </summary>
        public void Init(NonPlayerCharacter character)
        {
            Character = character;
            if (character.characterData.stateGraph.Get() == null)
                return;

            IdleStack = new PackageStack();
            IdleStack.Init(this);
            BackgroundStack = new PackageStack();
            BackgroundStack.Init(this);
            OverrideStack = new PackageStack();
            OverrideStack.Init(this);

            // The blackboard wrapper wraps the blackboard of the graph returned by the pool, not
            // the asset's.
            GraphInstance = (AIStateGraph)MonoBehaviourSingleton<GraphPool>.Instance.InstantiateGraph(character.characterData.stateGraph.Get());
            BlackboardWrapper = new BlackboardWrapper(GraphInstance.blackboard);
            GraphInstance.Init(this);
            Targetter = new AITargetter(character, RPGBalance.Instance.idleVisionCheckMin, RPGBalance.Instance.idleVisionCheck);
            character.OnDialogStart += OnDialogStart;
            character.OnDialogEnd += OnDialogStop;
        }
        /// <summary>
        /// Remembers whether the navigator was moving, so OnDialogStop restarts only movement that
        /// OnDialogStart stopped; a character already stopped stays stopped.
        /// </summary>
        bool dialogSavedWasMoving = false;
        private void OnDialogStart(CharacterBase dialoger)
        {
            dialogSavedWasMoving = !Character.Navigator.IsStopped;
            Character.Navigator.IsStopped = true;

            // The dialog state is optional; each dialog gets a new instance that is initialised,
            // created and entered in that order.
            AIState dialogStatePrefab = Character.characterData.dialogState.Get();
            if (dialogStatePrefab != null)
            {
                DialogState = UnityEngine.Object.Instantiate(dialogStatePrefab);
                DialogState.Init(this);
                DialogState.CreateState();
                DialogState.OnEnter();
            }
        }
        private void OnDialogStop(CharacterBase dialoger)
        {
            if(dialogSavedWasMoving)
                Character.Navigator.IsStopped = false;

            // Leaves and destroys the instance made in OnDialogStart.
            if (DialogState != null)
            {
                DialogState.OnLeave(false);
                UnityEngine.Object.Destroy(DialogState);
            }
        }
        /// <summary>
        /// Enabled packages are gathered with the character's own first and each module's appended
        /// in module order; all three stacks are created before the graph.
        /// </summary>
        public void CreateState()
        {
            List<PackageAssetContainer> idlePackages = Character.characterData.idlePackages.Get().Where(p => !p.Disabled).ToList();
            List<PackageAssetContainer> backgroundPackages = Character.characterData.backgroundPackages.Get().Where(p => !p.Disabled).ToList();
            List<PackageAssetContainer> overridePackages = Character.characterData.overridePackages.Get().Where(p => !p.Disabled).ToList();
            foreach (CharacterModule module in Character.characterData.modules.Get())
            {
                idlePackages.AddRange(module.idlePackages.Get().Where(p => !p.Disabled));
                backgroundPackages.AddRange(module.backgroundPackages.Get().Where(p => !p.Disabled));
                overridePackages.AddRange(module.overridePackages.Get().Where(p => !p.Disabled));
            }
            IdleStack.SetPackageList(idlePackages);
            BackgroundStack.SetPackageList(backgroundPackages);
            OverrideStack.SetPackageList(overridePackages);

            IdleStack.CreateState();
            BackgroundStack.CreateState();
            OverrideStack.CreateState();
            GraphInstance.CreateState();
        }
        /// <summary>
        /// Unpauses the idle package only when paused and asked to; the navigator is restored once
        /// per save, and SetDestination runs only when the saved IsStopped was false.
        /// </summary>
        public void LoadNavigationState(bool unPauseStack)
        {
            if (stackPaused && unPauseStack)
            {
                stackPaused = false;
                IdleStack?.currentPackage?.OnUnPause();
            }

            if (!navigationIsSaved)
                return;
            navigationIsSaved = false;
            if (Character.Navigator != null)
            {
                Character.Navigator.IsStopped = pauseIsStoppedState;
                Character.Navigator.UpdateRotation = pauseUpdateRotation;
                if (!pauseIsStoppedState)
                    Character.Navigator.SetDestination(pausePositionState);
            }
        }
        /// <summary>
        /// A save taken while one is pending is ignored, so the oldest values win. The flag is set
        /// even with no navigator, in which case the matching load just clears it.
        /// </summary>
        public void SaveNavigationState(bool pauseStack)
        {
            if (!stackPaused && pauseStack)
            {
                stackPaused = true;
                IdleStack?.currentPackage?.OnPause();
            }

            if (navigationIsSaved)
                return;
            navigationIsSaved = true;
            if (Character.Navigator != null)
            {
                pauseIsStoppedState = Character.Navigator.IsStopped;
                pauseUpdateRotation = Character.Navigator.UpdateRotation;
                pausePositionState = Character.Navigator.Destination;
            }
        }
        /// <summary>
        /// Any type other than Background or Idle yields OverrideStack.
        /// </summary>
        public PackageStack GetStack(CharacterStackType type)
        {
            if (type == CharacterStackType.Background)
                return BackgroundStack;
            if (type == CharacterStackType.Idle)
                return IdleStack;
            return OverrideStack;
        }
        
        /// <summary>
        /// Graph state gizmos are drawn only when no override package is current, matching the rule
        /// in Update.
        /// </summary>
        public void DrawStateGizmos()
        {
            if (OverrideStack.currentPackage == null)
                (GraphInstance.currentState as AIStateNode)?.InstancedState.DrawStateGizmos();
        }

        public void DrawDearDebugger()
        {
            // "giveup" holds a time stamp; with giveup 25.4 at Time.time 20 the text shows 5
            // seconds.
            if(Character.blackboard.ContainsVariable("giveup") && Character.blackboard.GetValue<float>("giveup") > Time.time)
            {
                ImGui.Text("GIVING UP FOR: " + Mathf.Round(Character.blackboard.GetValue<float>("giveup")-Time.time) + " SECONDS");
            }
            if (ImGui.TreeNode("Blackboard"))
            {
                ImGui.Indent();
                foreach (KeyValuePair<string, Variable> pair in BlackboardWrapper.variables)
                {
                    ImGui.Text(pair.Key + ": " + pair.Value.value);
                }
                ImGui.Unindent();
                ImGui.TreePop();
            }
            ImGui.Text("Targetter:");
            ImGui.Indent();
            Targetter.DrawDearDebugger();
            ImGui.Unindent();

            if (OverrideStack.currentPackage != null)
            {
                ImGui.Spacing();
                ImGui.Text("Current Overriding:" + OverrideStack.currentPackage.name);
                ImGui.Indent();
                OverrideStack.currentPackage.DrawDearDebugger(true);
                ImGui.Unindent();
            }
            else
            {
                ImGui.Spacing();
                ImGui.Text("Current State: " + GraphInstance.currentStateName);
                if (GraphInstance.currentState is AIStateNode node)
                {
                    ImGui.Indent();
                    node.InstancedState.DrawDearDebugger();
                    ImGui.Unindent();
                }
            }
            if (BackgroundStack.currentPackage != null)
            {
                ImGui.Spacing();
                ImGui.Text("Current Background Package:" + BackgroundStack.currentPackage.name);
                ImGui.Indent();
                BackgroundStack.currentPackage.DrawDearDebugger(true);
                ImGui.Unindent();
            }
        }

        /// <summary>
        /// Restores the stacks from the snapshot instead of calling their CreateState, then
        /// rebuilds the graph.
        /// </summary>
        public void LoadState(CharacterAIManagerState state)
        {
            IdleStack.LoadState(state.idleStackState);
            BackgroundStack.LoadState(state.backgroundStackState);
            OverrideStack.LoadState(state.overrideStackState);
            GraphInstance.CreateState();
        }

        /// <summary>
        /// Only the stacks are captured; the graph, targetter and navigation pause values are left
        /// out.
        /// </summary>
        public CharacterAIManagerState SaveState()
        {
            return new CharacterAIManagerState()
            {
                idleStackState = IdleStack.SaveState(),
                backgroundStackState = BackgroundStack.SaveState(),
                overrideStackState = OverrideStack.SaveState()
            };
        }

        /// <summary>
        /// A live dialog state runs alone. Otherwise stun, the disabled modifier, global dialog and
        /// the spawn animation each skip the tick, checked in that order.
        /// </summary>
        public void Update()
        {
            if (DialogState != null)
            {
                DialogState?.Update();
                return;
            }
            if (Character.IsStunned)
                return;
            // The disabled modifier runs first; when it returns true, DialogEnabled is not read.
            if (disabledModifier.RunStack() || GarratoGame.instance.DialogEnabled)
                return;

            if (Character.avatar.characterAnimator.IsPlayingSpawnAnimation)
                return;

            using (targeterMarker.Auto())
                Targetter.Update();

            // The override stack updates before the graph check, so a package it starts this frame
            // already blocks the graph.
            OverrideStack.Update();
            if (OverrideStack.currentPackage == null)
                GraphInstance?.UpdateGraph();
            BackgroundStack.Update();
        }
        /// <summary>
        /// Tears down the stacks, the graph if one exists, and the targetter.
        /// </summary>
        public void Destroy()
        {
            IdleStack.Destroy();
            BackgroundStack.Destroy();
            OverrideStack.Destroy();
            GraphInstance?.Destroy();
            Targetter.Destroy();
        }
        /// <summary>
        /// Draws either the override stack's gizmos or the graph's, never both.
        /// </summary>
        public void DrawGizmos()
        {
            if (OverrideStack.currentPackage != null)
                OverrideStack.DrawGizmos();
            else
                GraphInstance?.DrawGizmos();
        }
    }
}
