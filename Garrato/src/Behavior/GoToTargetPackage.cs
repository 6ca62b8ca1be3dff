/*
 * Moves an NPC to a fixed point, given either absolutely or as an offset from the spawn point in
 * its NPC record. CreateState and LoadState both run StartMovement after the base call has stored
 * the instance data. A new package and one restored from a save therefore each snap the target to
 * the navmesh and set the destination, gait and stopping distance once. OnEnter pushes the
 * idle-modification flags to the blackboard, and OnLeave sets them and the gait flags back to
 * false. The three status flags only feed the debugger window.
 */
using Garrato.AI;
using Garrato.RecordSystem;
using RG.ImGui;
using UnityEngine;
using Drawing;
using ImGuiNET;
using Unity.Mathematics;

namespace Garrato.Behavior
{
    [CreateAssetMenu(menuName = "Garrato/AI/Package System/Packages/Go To Target")]
    public class GoToTargetPackage : AIPackageAsset
    {
        public enum MoveType
        {
            Walk,
            Run,
            Sprint,
            Crouch
        }

        [System.Serializable]
        public class GoToTargetInstanceData : PackageInstanceData
        {
            public bool isRelative;
            public Vector3 targetPosition;
            public float targetRadius;
            public bool enableRotation;
            public float rotation;
            
            /// <summary>
            /// Only controls the error log; failedSample is set either way.
            /// </summary>
            public bool throwErrorIfFail = true;
        }
        
        public MoveType moveType;

        [Header("Idle Modifications")]
        public bool disableDialog;
        public bool disableIdleRotation;
        public bool disableGreeting;

        bool noNavigator;
        bool failedSample;
        bool startedMoving;

        public override System.Type PackageInstanceDataType => typeof(GoToTargetInstanceData);
        public GoToTargetInstanceData InstanceData
        {
            get => (GoToTargetInstanceData) m_instanceData;
            set => m_instanceData = value;
        }


        public override void CreateState(PackageInstanceData instanceData)
        {
            base.CreateState(instanceData);
            StartMovement();
        }

        public override void LoadState(PackageAssetSaveState state)
        {
            base.LoadState(state);
            StartMovement();
        }

        public override void OnEnter()
        {
            base.OnEnter();

            
            Blackboard.SetValue("DisableDialog", disableDialog);
            Blackboard.SetValue("DisableIdleRotation", disableIdleRotation);
            Blackboard.SetValue("DisableGreeting", disableGreeting);
        }

        public override void OnLeave()
        {
            Character.IsSprinting = false;
            Character.IsRunning = false;
            Character.IsCrouching = false;
            // Reset to 0 rather than to any earlier value.
            Character.Navigator.StoppingDistance = 0;
            Blackboard.SetValue("DisableDialog", false);
            Blackboard.SetValue("DisableIdleRotation", false);
            Blackboard.SetValue("DisableGreeting", false);
        }

        void StartMovement()
        {
            if (Character.Navigator == null)
            {
                noNavigator = true;
                return;
            }

            // targetRadius serves twice: as the search radius for snapping the target to the
            // navmesh and as the stopping distance. The NPC therefore halts anywhere within that
            // radius of the snapped point.
            if (Character.Navigator.SamplePosition(GetPosition(), InstanceData.targetRadius,
                    out NavigatorHit outSample))
            {
                startedMoving = true;
                Character.Navigator.SetDestination(outSample.position);

                // Sprint, Run and Crouch each set exactly one of the three flags; Walk leaves all
                // three false.
                Character.IsSprinting = (moveType == MoveType.Sprint);
                Character.IsRunning = (moveType == MoveType.Run);
                Character.IsCrouching = (moveType == MoveType.Crouch);
                Character.Navigator.IsStopped = false;
                Character.Navigator.UpdateRotation = true;
                Character.Navigator.StoppingDistance = InstanceData.targetRadius;
                return;
            }

            if(InstanceData.throwErrorIfFail)
                Debug.LogError($"Failed 'go to target package' for character {Character.characterData.CharName}");
            failedSample = true;
        }

        Vector3 GetPosition()
        {
            // Relative mode casts the record to NPCRecord. A spawn point of (10,0,5) with a target
            // of (2,0,-1) yields (12,0,4).
            if (InstanceData.isRelative)
                return ((NPCRecord) Character.Record).SpawnPoint.position + InstanceData.targetPosition;
            return InstanceData.targetPosition;
        }


        public override void DrawRuntimeGizmos()
        {
            Draw.ingame.SphereOutline(GetPosition(), 0.3f, UnityEngine.Color.green);
            Draw.ingame.Line(Character.EyePosition, GetPosition(), UnityEngine.Color.green);
        }

        public override void DrawDearDebugger(bool isActive)
        {
            ImGui.Text("Target Position: " + GetPosition());
            ImGui.Text("Started Moving: " + startedMoving);
            ImGui.Text("No Navigator: " + noNavigator);
            ImGui.Text("Failed Sample: " + failedSample);
        }

        /// <summary>
        /// Takes the spawn point as an argument instead of reading the character's record, so it
        /// works in the editor without a live character.
        /// </summary>
        public override void DrawEditorGizmos(Vector3 spawnPoint, CharacterRecord characterRecord,
            PackageInstanceData instanceData)
        {
            var data = (GoToTargetInstanceData) instanceData;
            Vector3 pos = data.targetPosition;
            if (data.isRelative)
                pos += spawnPoint;
            Draw.WireSphere(pos, 0.3f, UnityEngine.Color.green);
        }
    }
}
