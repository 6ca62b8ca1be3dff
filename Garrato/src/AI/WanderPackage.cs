/*
 * Makes an NPC wander. On entry it picks a location from the instance area around the record's
 * spawn point. Update starts a wander when the navigator is near its destination, or before the
 * first wander, after a base delay plus a random offset. StartWander picks a random point in the
 * location, retrying for one within the distance range when the character is already inside, then
 * samples a reachable point asynchronously and walks there or, after the first wander, may
 * teleport there instead. The instance schedule decides whether the package's conditions pass.
 */
using System;
using Drawing;
using ImGuiNET;
using Garrato.RecordSystem;

using UnityEngine;

namespace Garrato.AI
{
    [CreateAssetMenu(menuName = "Garrato/AI/Package System/Packages/Wander")]
    public class WanderPackage : AIPackageAsset
    {
        #region Data
        [Serializable]
        public class WanderInstanceData : PackageInstanceData
        {
            public PackageArea area = new PackageArea();
            public PackageAssetSchedule time = new PackageAssetSchedule();
        }
        
        public WanderInstanceData InstanceData
        {
            // The stored data is of the base type; the as-cast gives null when it is not
            // WanderInstanceData.
            get { return m_instanceData as WanderInstanceData; }
            set { m_instanceData = value; }
        }
        
        public override Type PackageInstanceDataType
        {
            get { return typeof(WanderInstanceData); }
        }
        #endregion
        
        
        #region Settings
        [Header("Wander")] 
        [SerializeField] private float minWanderDistance;
        [SerializeField] private float maxWanderDistance;
        /// <summary>
        /// Added to the navigator's stopping distance to decide the character has arrived.
        /// </summary>
        [SerializeField] private float wanderKeepDistance;
        [SerializeField] private float wanderDelay;
        [SerializeField] private float wanderDelayRandomOffset;
        #endregion
        
        
        #region Variables
        /// <summary>
        /// -1 means no wait is pending; otherwise the wait's start time, already including the
        /// random offset.
        /// </summary>
        private float wanderDelayTime = -1;
        private bool ranFirstWander;
        private PackageArea.PackageAreaLocation selectedLocation;
        #endregion
        
        
        #region Emthods
        public override void OnEnter()
        {
            selectedLocation = InstanceData.area.GetArea(CharacterRecord.SpawnPoint.position, CharacterRecord);
        }

        public override bool PassesConditions(NonPlayerCharacter character)
        {
	        return InstanceData.time.Success();
        }
        
        public override void Update()
        {
	        if (Character.Navigator == null || !Character.Navigator.CanNavigate) return;
	        
	        if (Character.Navigator.RemainingDistance <= Character.Navigator.StoppingDistance + wanderKeepDistance || !ranFirstWander)
	        {
		        // Arrival first only schedules the wait; a later frame wanders once wanderDelay
		        // more seconds pass. Example: arriving at 10 with offset 1.5 and delay 5 stores
		        // 11.5 and wanders after 16.5. Before the first wander the compare uses -1 plus
		        // wanderDelay.
		        if (wanderDelayTime == -1 && ranFirstWander)
		        {
                    wanderDelayTime = Time.time + UnityEngine.Random.Range(0, wanderDelayRandomOffset);
		        }
		        else if (Time.time > wanderDelayTime + wanderDelay)
	            {
	                StartWander();
	                wanderDelayTime = -1;
                    ranFirstWander = true;
                }
	        }
        }
        
        private void StartWander()
        {
	        if (Character.Navigator == null || !Character.Navigator.CanNavigate) return;
	        bool firstWander = !ranFirstWander;
	        var minDistance = minWanderDistance;
	        var maxDistance = maxWanderDistance;
            // Keeps min within 0.01 and max and max no less than min; min 5 and max 3 become 3 and
            // 3.
            minDistance = Mathf.Clamp(minDistance, 0.01f, maxDistance);
            maxDistance = Mathf.Clamp(maxDistance, minDistance, maxDistance);
            Vector3 goToPosition = selectedLocation.RandomPointInside();
            
            // Retries happen only when already inside the location; from outside the first point
            // is used. After 20 misses the last point is kept.
            if (selectedLocation.InArea(Character.transform.position))
            {
	            int tries = 20;
	            float distance = Vector3.Distance(Character.transform.position, goToPosition); 
	            while ((distance < minDistance || distance > maxDistance) && tries > 0)
	            {
		            goToPosition = selectedLocation.RandomPointInside();
		            distance = Vector3.Distance(Character.transform.position, goToPosition);
		            tries--;
	            }
            }
            
            // The target height is set to the character's own before sampling a reachable point.
            goToPosition.y = Character.transform.position.y;
            

            Character.Navigator.SamplePathAsync(goToPosition, Mathf.Infinity, delegate(bool success, NavigatorHit hit)
            {
	            // When sampling ends, the character moves only if it succeeded, the package is
	            // still enabled and no dialog is active; otherwise navigation stops. The first
	            // wander always walks, and later ones walk only if the teleport is refused.
	            if (success && isEnabled && !Character.DialogActive)
	            {
		            if (firstWander || !TryTeleportToPoint(hit.position))
		            {
			            Character.Navigator.IsStopped = false;
			            Character.Navigator.UpdateRotation = true;
			            Character.Navigator.SetDestination(hit.position);
		            }
	            }
	            else
	            {
		            Character.Navigator.IsStopped = true;
	            }
            });
        }
        
        public override void DrawDearDebugger(bool isActive)
        {
            if (InstanceData.time.enabled) ImGui.Text("Time: " + InstanceData.time);
        }
        
        public override void DrawRuntimeGizmos()
        {
	        if (InstanceData?.area == null) return;
	        
	        InstanceData.area.DrawRuntimeGizmo(CharacterRecord.SpawnPoint.position, CharacterRecord, Color.blue);
	        
	        if (!Character.Navigator.IsStopped)
	        {
		        Draw.ingame.WireSphere(Character.Navigator.Destination, 0.2f, Color.yellow);
		        Draw.ingame.Line(Character.EyePosition, Character.Navigator.Destination, Color.yellow);
	        }
        }
        
        public override void DrawEditorGizmos(Vector3 spawnPoint, CharacterRecord characterRecord, PackageInstanceData instanceData)
        {
	        // The explicit cast throws on the wrong type; data with no area gets an empty one so
	        // drawing can go on.
	        var data = (WanderInstanceData)instanceData;
	        if (data == null) return;
	        if (data.area == null)
		        data.area = new PackageArea();
	        
	        data.area.DrawEditorGizmo(((NPCRecord)characterRecord).SpawnPoint.position, characterRecord, Color.blue, name);
        }
        
        private bool TryTeleportToPoint(Vector3 goToPosition)
        {
	        // Teleports at most once per character, through RanAutoTeleport, and only for a long
	        // enough trip with both the character and the destination far enough from the current
	        // camera.
	        if (Character.RanAutoTeleport) return false;
	        if (Vector3.Distance(Character.transform.position, goToPosition) < RPGBalance.Instance.autoTeleportMinTravelDistance) return false;
	        if (Vector3.Distance(Character.transform.position, CameraManager.CurrentCamera.transform.position) < RPGBalance.Instance.autoTeleportNPCDistance) return false;
	        if (Vector3.Distance(goToPosition, CameraManager.CurrentCamera.transform.position) < RPGBalance.Instance.autoTeleportObjectDistance) return false;
	        
	        Character.Navigator.Teleport(goToPosition);
	        Character.RanAutoTeleport = true;
	        return true;
        }
        #endregion
    }
}
