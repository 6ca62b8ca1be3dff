/*
 * Runs a list of package assets as one package through a nested PackageStack. Conditions,
 * entering, leaving, saving, loading and debug drawing are forwarded to that stack. Init must run
 * before CreateState, since Init creates the stack. CreateState pairs each enabled asset with
 * either its own instance data or an override from this instance, matched by list index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Garrato.Avatar;
using Sirenix.Serialization;

namespace Garrato.AI
{
    [CreateAssetMenu(menuName = "Garrato/AI/Package System/Packages/Package Template Package")]
    public class PackageTemplatePackage : AIPackageAsset
    {
        [Serializable]
        public class PackageTemplateInstanceData : PackageInstanceData
        {
            /// <summary>
            /// overrideDatas[i] decides whether packageInstanceDatas[i] replaces the data of
            /// packageAssets[i].
            /// </summary>
            public List<bool> overrideDatas;
            [SerializeReference]
            public List<PackageInstanceData> packageInstanceDatas = new List<PackageInstanceData>();
        }
        [Serializable]
        public class PackageTemplateSaveState : PackageAssetSaveState
        {
            /// <summary>
            /// Saved state of the nested stack.
            /// </summary>
            public PackageStack.PackageStackSaveState packageStackSaveState;
        }

        /// <summary>
        /// Stored by the Odin serializer instead of Unity's serializer.
        /// </summary>
        [NonSerialized, OdinSerialize]
        public List<PackageAssetContainer> packageAssets;

        /// <summary>
        /// Created in Init; each call to Init replaces it.
        /// </summary>
        private PackageStack packageStack;
        

        // INHERITS
        public override Type PackageInstanceDataType
        {
            get { return typeof(PackageTemplateInstanceData); }
        }
        public new PackageTemplateInstanceData InstanceData
        {
            get { return (PackageTemplateInstanceData)m_instanceData; }
            set { m_instanceData = value; }
        }

        public override void Init(CharacterAIController aiManager)
        {
            base.Init(aiManager);
            packageStack = new PackageStack();
            packageStack.Init(aiManager);
        }

        public override void CreateState(PackageInstanceData instanceData)
        {
            base.CreateState(instanceData);

            // New containers are built, so override data is never written into the shared
            // packageAssets entries.
            List<PackageAssetContainer> assembledAssets = new List<PackageAssetContainer>();
            // i indexes packageAssets and both override lists together. Skipping a disabled entry
            // still advances i, so overrides stay aligned with the full list. Example: with entry
            // 0 disabled and overrideDatas[1] true, entry 1 runs with packageInstanceDatas[1].
            for (int i = 0; i < packageAssets.Count; i++)
            {
                if (packageAssets[i].Disabled)
                {
                    continue;
                }
                PackageAssetContainer packageAssetContainer = new PackageAssetContainer();
                packageAssetContainer.PackageAsset = packageAssets[i].PackageAsset;
                packageAssetContainer.Disabled = packageAssets[i].Disabled;
                // Override lists shorter than i + 1 fall back to the asset's own data.
                if (InstanceData.overrideDatas.Count > i && InstanceData.packageInstanceDatas.Count > i && InstanceData.overrideDatas[i] == true)
                {
                    packageAssetContainer.InstanceData = InstanceData.packageInstanceDatas[i];
                }
                else
                {
                    packageAssetContainer.InstanceData = packageAssets[i].InstanceData;
                }
                assembledAssets.Add(packageAssetContainer);
            }
            packageStack.SetPackageList(assembledAssets);
            packageStack.CreateState();
            
        }

        /// <summary>
        /// The stack state is saved first, then the base class fills its part of the same object.
        /// </summary>
        public override PackageAssetSaveState SaveState()
        {
            PackageTemplateSaveState packageTemplateSaveState = new PackageTemplateSaveState();
            packageTemplateSaveState.packageStackSaveState = packageStack.SaveState();
            base.SaveState(packageTemplateSaveState);
            return packageTemplateSaveState;
        }
        /// <summary>
        /// The state must be a PackageTemplateSaveState, or the cast throws. Only the nested stack
        /// is restored here.
        /// </summary>
        public override void LoadState(PackageAssetSaveState state)
        {
            PackageTemplateSaveState packageTemplateSaveState = (PackageTemplateSaveState)state;
            packageStack.LoadState(packageTemplateSaveState.packageStackSaveState);
        }

        /// <summary>
        /// Passes exactly when the nested stack passes.
        /// </summary>
        public override bool PassesConditions(NonPlayerCharacter character)
        {
            return packageStack.PassesConditions(character);
        }
        public override void OnEnter()
        {
            packageStack.OnEnter();
        }
        public override void OnLeave()
        {
            packageStack.OnLeave();
        }
        public override void DrawDearDebugger(bool isActive)
        {
            packageStack.DrawDearDebugger();
        }
    }
}
