/*
 * Drives a non-player character to follow either another character's record or a fixed point while
 * the package is active. OnEnter subscribes to the followed character's teleports, can make the
 * followed record this character's relationship overrider, and registers targeting mods. OnLeave
 * undoes each of these, so the two must stay paired. Each Update picks sprint or walk from the
 * distance to the last destination, repeats an idle voice line every ten seconds, and may teleport
 * an off-screen follower near the target. It then re-paths only when needed. PassesConditions uses
 * the same GetTargetPosition lookup to decide whether the package may start.
 */
using System;
using UnityEngine;
using ImGuiNET;
using Garrato.RecordSystem;
using Garrato.Utility;
using Pathfinding;

namespace Garrato.AI
{
    [CreateAssetMenu( menuName = "Garrato/AI/Package System/Packages/Follow" )]
    public class FollowPackage : AIPackageAsset
    {
        [System.Serializable]
        public class FollowPackageInstanceData : PackageInstanceData
        {
            /// <summary>
            /// Record to follow; when this reference is null, GetTargetPosition falls back to
            /// followPosition.
            /// </summary>
            [RecordReferenceInfo( typeof( CharacterRecord ) )]
            public RecordReference followCharacter;

            public Vector3 followPosition;

            /// <summary>
            /// When false, PassesConditions rejects the package and runtime gizmos are not drawn.
            /// </summary>
            public bool enable = true;

            /// <summary>
            /// When true, OnEnter sets the followed record as this character's relationship
            /// overrider.
            /// </summary>
            public bool markAlly = true;
        }

        [Header("Distances")]
        public float minDistance = 5f;

        /// <summary>
        /// At or beyond this distance Update stops the navigator instead of chasing; it is also the
        /// navmesh sample radius for the destination.
        /// </summary>
        public float maxDistance = 50f;

        /// <summary>
        /// Checked only by PassesConditions when failConditionsIfTooFarDistance is set, together
        /// with maxDistance, so the smaller of the two wins; with 50 and 30 the package starts only
        /// within 30 units.
        /// </summary>
        public float startDistance = 50f;

        [Tooltip("How far target must be before character will run")]
        public float runDistance = 10f;

        public bool failConditionsIfTooFarDistance;

        /// <summary>
        /// Teleport places the follower this far back from the target along the camera's horizontal
        /// view direction, e.g. 1.5 units toward the camera side.
        /// </summary>
        [Header("Teleport")]

        public float teleportBehindCameraDistance = 1.5f;

        /// <summary>
        /// With this enabled, ShouldTeleport refuses while the target is closer than
        /// teleportTooFarDistance; at its default of zero that check never refuses.
        /// </summary>
        public bool enableTooFarTeleport = true;

        public bool enableNoPathTeleport = true;

        /// <summary>
        /// Seconds between the no-path checks in ShouldTeleport; the timer restarts only once the
        /// follower has been found off screen.
        /// </summary>
        public float teleportNoPathCalcDelay = 1f;

        public float teleportTooFarDistance;

        [Header("Features")]
        public bool disableTargeting;
        public bool disableBeingTargeted;



        /// <summary>
        /// Casts the base instance data, so reading it throws InvalidCastException if the stored
        /// data is of another type.
        /// </summary>
        public FollowPackageInstanceData InstanceData {
            get => (FollowPackageInstanceData)this.m_instanceData;
            set => this.m_instanceData = value;
        }
        public override Type PackageInstanceDataType => typeof( FollowPackageInstanceData );

        /// <summary>
        /// -1 means no idle line has played yet, so the first Update plays one at once.
        /// </summary>
        private float idleVoiceTime = -1;

        /// <summary>
        /// Position the navigator was last sent toward; used for the sprint decision and to skip
        /// re-pathing.
        /// </summary>
        private Vector3 currentTargetPosition;

        /// <summary>
        /// Mod callback that ignores its input and always returns false.
        /// </summary>
        private bool DisableEventStack( bool value ) {
            return false;
        }

        /// <summary>
        /// Set only when OnEnter actually changes the overrider, so OnLeave clears the overrider
        /// and flip mode only if this package installed it.
        /// </summary>
        private bool disableAllyOnLeave = false;

        private bool dialogSavedWasMoving;

        /// <summary>
        /// When true, Update does nothing and OnEnter stops the navigator.
        /// </summary>
        private bool inDialogMode;

        private bool startedFollowing;

        public override void OnEnter()
        {
            // A record with no spawned character skips both the teleport subscription and ally
            // marking.
            CharacterBase followCharacter = this.GetFollowCharacterRecord()?.SpawnedCharacter;

            if ( followCharacter != null )
            {
                followCharacter.OnTeleport += this.OnTargetTeleport;

                if ( this.InstanceData.markAlly )
                {
                    // Compared before setting, so an overrider that already was the followed
                    // record is left in place on leave.
                    disableAllyOnLeave = this.Character.Relationships.Overrider != followCharacter.Record;
                    this.Character.Relationships.SetOverrider( followCharacter.Record );
                }
            }

            if ( this.disableTargeting ) {
                this.Character.aiController.CanTargetOthers.RegisterMod( this.DisableEventStack );
            }

            if ( this.disableBeingTargeted ) {
                this.Character.aiController.CanBeTargeted.RegisterMod( this.DisableEventStack );
            }

            if ( this.inDialogMode ) {
                this.Character.Navigator.IsStopped = true;
            }
        }

        public override void OnLeave()
        {
            // Stops movement so the character does not keep walking toward the last follow
            // destination after the package ends.
            if ( this.Character.Navigator != null ) {
                this.Character.Navigator.IsStopped = true;
                this.Character.Navigator.UpdateRotation = true;
            }

            CharacterBase followCharacter = this.GetFollowCharacterRecord()?.SpawnedCharacter;

            if ( followCharacter != null )
            {
                followCharacter.OnTeleport -= this.OnTargetTeleport;

                if ( this.disableAllyOnLeave )
                {
                    this.Character.Relationships.SetOverrider( null );
                    this.Character.Relationships.SetFlipMode( false );
                }
            }

            if ( this.disableTargeting ) {
                this.Character.aiController.CanTargetOthers.UnregisterMod( this.DisableEventStack );
            }

            if ( this.disableBeingTargeted ) {
                this.Character.aiController.CanBeTargeted.UnregisterMod( this.DisableEventStack );
            }
        }

        /// <summary>
        /// Only far teleports are mirrored; near ones are left for Update to catch up by walking or
        /// TeleportClose.
        /// </summary>
        private void OnTargetTeleport( WorldPosition newLocation, WorldPosition oldLocation, bool isFar ) {
            if ( !isFar ) {
                return;
            }

            // This is the follower's own record, captured now because the deferred lambda may run
            // when this.Character is null.
            CharacterRecord followRecord = this.Character.Record;

            // If no pathfinding graph is active when the lambda runs, the teleport is dropped with
            // a log message; if the character is gone, its record is moved to the new map and
            // position and respawned.
            CoroutineManager.RunMultiFrameCoroutine( 5, () =>
            {
                if ( AstarPath.active != null ) {
                    Debug.Log( "Teleporting Character" );

                    if ( this.Character != null ) {
                        this.Character.TeleportFar( newLocation.position, newLocation.map );
                    }
                    else
                    {
                        Debug.Log( "Respawning Character" );
                        followRecord.transform.position = newLocation.position;
                        followRecord.transform.mapID = newLocation.map.id;
                        followRecord.Spawn( SaveReason.Loading );
                    }
                }
                else {
                    Debug.Log( "Failed to Teleport Character" );
                }
            } );
        }

        public override void Update()
        {
            if ( this.Character.Navigator == null || this.inDialogMode ) {
                return;
            }

            // Run/Walk
            if ( ! this.Character.Navigator.IsStopped )
            {
                // Measured against the current destination, not the live target: with runDistance
                // 10, a follower 12 units from its destination sprints and walks once within 10.
                float distance = Vector3.Distance( this.currentTargetPosition, this.Character.transform.position );

                if ( distance >= this.runDistance ) {
                    this.Character.StartSprint();
                }
                else {
                    this.Character.StartWalk();
                }
            }

            // 10 second idle delay
            if ( this.idleVoiceTime == -1 || Time.time > this.idleVoiceTime + 10f ) {
                // Plays when more than 10 seconds have passed; a line at 30 s allows the next on
                // the first frame after 40 s.
                this.Character.Voice.PlayVoice( CharacterVoices.CharacterVoice.idle );
                this.idleVoiceTime = Time.time;
            }

            // An unresolvable follow record ends the update here and leaves the navigator in its
            // previous state.
            if ( ! this.GetTargetPosition( out Vector3 targetPosition ) ) {
                return;
            }

            float targetDistance = Vector3.Distance( targetPosition, this.Character.transform.position );

            // Runs before the stop check below, which still uses the pre-teleport targetDistance,
            // so a follower teleported this frame can also re-path at once.
            if ( targetDistance > this.minDistance && this.ShouldTeleport( targetPosition ) ) {
                this.Teleport( targetPosition );
            }

            // With minDistance 5 and maxDistance 50, only targets more than 5 and less than 50
            // units away are chased.
            if ( targetDistance <= this.minDistance || targetDistance >= this.maxDistance ) {
                this.Character.Navigator.IsStopped = true;
                return;
            }

            // While moving, a target that stays within minDistance of the current destination
            // keeps the existing path, so a new path is not requested every frame.
            if ( ! this.Character.Navigator.IsStopped && Vector3.Distance( this.currentTargetPosition, targetPosition ) <= this.minDistance ) {
                return;
            }

            this.Character.Navigator.SamplePosition( targetPosition, this.maxDistance, out NavigatorHit finalTarget );
            this.Character.Navigator.SetDestination( finalTarget.position );
            this.currentTargetPosition = targetPosition;
            this.Character.Navigator.IsStopped = false;
            this.Character.Navigator.UpdateRotation = true;
        }

        private float lastTeleportPathCalcTime = 0;
        private Plane[] planes;

        /// <summary>
        /// Checks run in order: teleport flags, the too-far distance, the no-path timer, camera
        /// visibility, then a path query. A follower whose bounds touch the camera frustum never
        /// teleports. With only too-far enabled, a far off-screen follower teleports without any
        /// path query.
        /// </summary>
        private bool ShouldTeleport( Vector3 targetPosition ) {
            if ( ! this.enableTooFarTeleport && ! this.enableNoPathTeleport ) {
                return false;
            }

            if ( this.enableTooFarTeleport && Vector3.Distance( targetPosition, this.Character.transform.position ) < this.teleportTooFarDistance ) {
                return false;
            }

            if ( this.enableNoPathTeleport && this.lastTeleportPathCalcTime + this.teleportNoPathCalcDelay > Time.time ) {
                return false;
            }

            this.planes = GeometryUtility.CalculateFrustumPlanes( CameraManager.CurrentCamera );

            if ( GeometryUtility.TestPlanesAABB( this.planes, this.Character.avatar.GetBounds() ) ) {
                return false;
            }

            // The timer restarts only here, after the off-screen test, so the delay throttles the
            // frustum and path queries.
            this.lastTeleportPathCalcTime = Time.time;

            if ( this.enableNoPathTeleport && this.Character.Navigator.SamplePath( targetPosition, 1f, out NavigatorHit finalTarget ) ) {
                return false;
            }

            return true;
        }

        private void Teleport( Vector3 targetPosition ) {
            // With y zeroed the offset stays horizontal; the vector is not renormalised, so a
            // camera pitched down 60 degrees halves the offset.
            Vector3 cameraOffset = CameraManager.CurrentCamera.transform.forward;
            cameraOffset.y = 0;
            Vector3 behindCamera = targetPosition - cameraOffset * this.teleportBehindCameraDistance;

            // If no navmesh point lies within 2 units of the offset position, no teleport happens
            // this frame.
            if ( this.Character.Navigator.SamplePosition( behindCamera, 2f, out NavigatorHit samplePosition ) ) {
                this.Character.TeleportClose( samplePosition.position );
            }
		}

        /// <summary>
        /// Returns false only when a follow reference exists but resolves to no record; an
        /// unspawned record still yields its stored transform position.
        /// </summary>
        private bool GetTargetPosition( out Vector3 position )
        {
            if ( this.InstanceData.followCharacter == null )
            {
                position = this.InstanceData.followPosition;
                return true;
            }

            CharacterRecord followRecord = this.GetFollowCharacterRecord();

            if ( followRecord == null ) {
                position = Vector3.zero;
                return false;
            }

            if ( followRecord.SpawnedCharacter != null ) {
                position = followRecord.SpawnedCharacter.transform.position;
                return true;
            }

            position = followRecord.transform.position;
            return true;
        }

        public override void DrawDearDebugger(bool isActive) {
            if ( isActive ) {
                ImGui.Text( "Enabled: " + this.InstanceData.enable.ToString() );

                if ( this.InstanceData.followCharacter == null ) {
                    ImGui.Text( "Follow Position: " + this.InstanceData.followPosition.ToString() );
                }
                else
                {
                    if ( this.GetFollowCharacterRecord() != null ) {
                        ImGui.Text( "Follow Character: " + this.GetFollowCharacterRecord().InstancedCharacterData.CharName );
                    }
                    else {
                        ImGui.Text( "Follow Character: Missing Reference" );
                    }
                }
            }
            else {
                ImGui.Text( "Enabled: " + this.InstanceData.enable.ToString() );
            }
        }

        public override void DrawRuntimeGizmos()
        {
            // Draws min and max rings around the target, a marker at it, and a line from the
            // follower's eyes.
            if ( this.GetTargetPosition( out Vector3 position ) && this.InstanceData.enable ) {
                Drawing.Draw.ingame.CircleXZ( position, this.minDistance, Color.blue );
                Drawing.Draw.ingame.CircleXZ( position, this.maxDistance, Color.blue );
                Drawing.Draw.ingame.SphereOutline( position, 0.4f, Color.green );
                Drawing.Draw.ingame.Line( Character.EyePosition, position, Color.yellow );
            }
        }

        /// <summary>
        /// Distance is measured from the passed character rather than this.Character.
        /// </summary>
        public override bool PassesConditions( NonPlayerCharacter character ) {
            if ( ! this.InstanceData.enable ) {
                return false;
            }

            if ( ! this.GetTargetPosition( out Vector3 position ) ) {
                return false;
            }

            float distance = Vector3.Distance( character.transform.position, position );

            if ( failConditionsIfTooFarDistance )
            {
                // With startDistance 50, maxDistance 30 and a target 40 units away, the second
                // test fails the conditions.
                if ( distance > this.startDistance || distance > this.maxDistance ) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Null when no follow reference is set.
        /// </summary>
        private CharacterRecord GetFollowCharacterRecord() => (CharacterRecord)this.InstanceData.followCharacter?.GetRecord();
    }
}
