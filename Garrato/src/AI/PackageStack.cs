/*
 * Runs one character's packages in priority order, where later entries win. Setup goes
 * SetPackageList, then Init, then CreateState; a save is restored with Init then LoadState
 * instead. Update re-picks the active package at most once per conditionCheckDelay, taking the
 * highest-index package whose conditions pass. It ticks that package on every call. StartPackage
 * handles the switch by calling OnLeave on the old package and OnEnter on the new one.
 */
using System;
using System.Collections.Generic;
using ImGuiNET;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.AI;

namespace Garrato.AI
{
    // Contains the currently running package (condition check passes) and saves the instantiated packages.
    public class PackageStack
    {
        public AIPackageAsset currentPackage { get; private set; }
        /// <summary>
        /// After SetPackageList, packages and packagesInstanceData line up by index, and
        /// CreateState relies on that.
        /// </summary>
        private List<AIPackageAsset> packages;

        private NonPlayerCharacter character;
        private CharacterAIController manager;

        private List<PackageInstanceData> packagesInstanceData;

        /// <summary>
        /// A skipped entry is left out of both lists, which keeps them aligned. For example,
        /// containers [A, null, B] give packages [A', B'] and data [dA, dB].
        /// </summary>
        public void SetPackageList(List<PackageAssetContainer> packageContainers)
        {
            packagesInstanceData = new List<PackageInstanceData>();
            packages = new List<AIPackageAsset>();
            for (int i = 0; i < packageContainers.Count; i++)
            {
                if (packageContainers[i] == null || packageContainers[i].PackageAsset == null) continue;
                packages.Add(packageContainers[i].PackageAsset.CreatePackageInstance());
                packagesInstanceData.Add(packageContainers[i].InstanceData);
            }
        }

        /// <summary>
        /// Needed before CreateState or LoadState, which pass manager on to each package. The
        /// character is what condition checks are run against.
        /// </summary>
        public void Init(CharacterAIController manager)
        {
            this.manager = manager;
            this.character = manager.Character;
        }

        public class PackageStackSaveState
        {
            public List<AIPackageAsset.PackageAssetSaveState> childPackageStates;
            public List<PackageInstanceData> instanceData;
        }

        public virtual PackageStackSaveState SaveState()
        {
            var stackData = new PackageStackSaveState();
            stackData.childPackageStates = new List<AIPackageAsset.PackageAssetSaveState>();
            // Stores the same list object, not a copy.
            stackData.instanceData = this.packagesInstanceData;
            for (int i = 0; i < packages.Count; i++)
            {
                stackData.childPackageStates.Add(packages[i].SaveState());
            }

            return stackData;
        }

        /// <summary>
        /// The currentPackage field is left unchanged here; the next selection picks the active
        /// package.
        /// </summary>
        public virtual void LoadState(PackageStackSaveState state)
        {
            // the stack is saved and loaded direct from our data holder instead of being created with an asset
            this.packagesInstanceData = state.instanceData;
            
            packages = new List<AIPackageAsset>();
            var loadedStates = new List<AIPackageAsset.PackageAssetSaveState>();
            // Entries without a parent asset are dropped from both packages and loadedStates, so
            // index i still matches in the loop below.
            foreach (var childState in state.childPackageStates)
            {
                if (childState.parentAsset == null)
                {
                    Debug.LogError("Package " + childState.customID + " is missing parent asset");
                    continue;
                }

                packages.Add(childState.parentAsset.CreatePackageInstance());
                loadedStates.Add(childState);
            }

            for (int i = 0; i < packages.Count; i++)
            {
                packages[i].Init(manager);
                packages[i].LoadState(loadedStates[i]);
            }
        }

        /// <summary>
        /// Expects packagesInstanceData to have an entry for every index of packages.
        /// </summary>
        public virtual void CreateState()
        {
            for (int i = 0; i < packages.Count; i++)
            {
                packages[i].Init(manager);
                packages[i].CreateState(this.packagesInstanceData[i]);
            }
        }

        public Dictionary<string, Type> GetInstanceDataTypes()
        {
            return null;
        }

        /// <summary>
        /// True if any package passes; this is the same test UpdatePackageSelection uses to choose.
        /// </summary>
        public bool PassesConditions(NonPlayerCharacter character)
        {
            for (var i = packages.Count - 1; i >= 0; i--)
            {
                var package = packages[i];
                if (package.PassesConditions(character))
                {
                    return true;
                }
            }

            return false;
        }

        public void OnEnter()
        {
        }

        /// <summary>
        /// Clearing currentPackage means the next selection treats any passing package as new and
        /// calls its OnEnter.
        /// </summary>
        public void OnLeave()
        {
            if (currentPackage != null)
            {
                currentPackage.OnLeave();
                currentPackage = null;
            }
        }

        /// <summary>
        /// Starts at 0, so the first selection happens once Time.time passes the delay.
        /// </summary>
        private float lastConditionCheckTime;

        public void Update()
        {
            // With a delay of 0.5 and the last check at 10.0, a call at 10.4 keeps the current
            // package and a call at 10.6 re-selects.
            if (Time.time - lastConditionCheckTime > RPGBalance.Instance.conditionCheckDelay)
            {
                UpdatePackageSelection();
                lastConditionCheckTime = Time.time;
            }

            if (currentPackage != null)
            {
                currentPackage.Update();
            }
        }

        /// <summary>
        /// isEnabled is cleared before OnLeave and set before OnEnter. Passing null leaves no
        /// package running.
        /// </summary>
        private void StartPackage(AIPackageAsset package)
        {
            if (currentPackage == package)
            {
                return;
            }

            if (currentPackage != null)
            {
                currentPackage.isEnabled = false;
                currentPackage.OnLeave();
            }

            currentPackage = package;

            if (currentPackage != null)
            {
                currentPackage.isEnabled = true;
                currentPackage.OnEnter();
            }
        }

        /// <summary>
        /// Returns the first match or null; a null id matches packages that have no customID.
        /// </summary>
        public AIPackageAsset GetChild(string customID)
        {
            foreach (var p in packages)
            {
                if (p != null && p.customID == customID) return p;
            }

            return null;
        }

        /// <summary>
        /// If the removed package was current, currentPackage still refers to it when selection
        /// runs, so StartPackage calls its OnLeave.
        /// </summary>
        public bool RemoveChild(AIPackageAsset package)
        {
            if (packages.Contains(package))
            {
                packages.Remove(package);
                if (currentPackage == package)
                {
                    UpdatePackageSelection();
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Re-adding a package moves it to the end, which gives it top priority. Selection runs
        /// right away so it can take over at once. Always returns true.
        /// </summary>
        public bool AddChild(AIPackageAsset package, PackageInstanceData instanceData)
        {
            if (packages.Contains(package))
            {
                packages.Remove(package);
            }

            packages.Add(package);
            package.Init(manager);
            package.CreateState(instanceData);
            UpdatePackageSelection();

            return true;
        }

        /// <summary>
        /// The highest passing index wins: with [Idle, Work] both passing, Work runs. If none pass,
        /// the current package is left and nothing runs.
        /// </summary>
        public void UpdatePackageSelection()
        {
            AIPackageAsset selectedPackage = null;
            for (var i = packages.Count - 1; i >= 0; i--)
            {
                var package = packages[i];
                if (package.PassesConditions(character))
                {
                    selectedPackage = package;
                    break;
                }
            }

            if (selectedPackage == currentPackage)
            {
                return;
            }

            StartPackage(selectedPackage);
        }

        /// <summary>
        /// Destroys every runtime copy but does not clear the list.
        /// </summary>
        public void Destroy()
        {
            for (var i = 0; i < packages.Count; i++)
            {
                packages[i].DestroyPackage();
            }
        }

        public bool IsBusy()
        {
            if (currentPackage == null)
            {
                return false;
            }

            return currentPackage.IsBusy();
        }

        /// <summary>
        /// Lists packages from highest index to lowest, which is priority order, and tags the
        /// running one.
        /// </summary>
        public void DrawDearDebugger()
        {
            ImGui.Text("Package List:");
            for (var i = packages.Count - 1; i >= 0; i--)
            {
                var package = packages[i];
                
                if (package == null) continue;

                string label = "[" + i + "] " + package.name;

                if (package == currentPackage)
                {
                    label += " (CURRENT)";
                }

                if (ImGui.TreeNode(label))
                {
                    package.DrawDearDebugger(package == currentPackage);
                    ImGui.TreePop();
                }
            }
        }

        public void DrawGizmos()
        {
            if (currentPackage != null)
            {
                currentPackage.DrawRuntimeGizmos();
            }
        }
    }
}
