/*
 * Drives a character through a loop: it chooses a random AI object in a package area, walks to one
 * of the object's enter points, uses the object for a while and then chooses again. When nothing
 * qualifies, it wanders to random points instead. Update runs the loop. Each frame it checks the
 * schedule, the changeInteractionTime deadline and whether another character took the current
 * target. It then calls PickRandomInteractable, which runs the search in GetRandomInteractable and
 * passes the result to SetTargetInteractable. StartUsingItem moves an object from targetedAIObject
 * (walking to it) to interactingAIObject (entered). Entering sets blackboard flags, sensor
 * modifiers and closed eyes, and targeting locks home doors. StartWaitToSearchAgain and OnLeave
 * undo all of these.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using ImGuiNET;
using Garrato.Avatar;

namespace Garrato.AI
{
    [CreateAssetMenu(menuName = "Garrato/AI/Packages/Object Interaction")]
    public class ObjectInteractionPackage : AIPackageAsset
    {
        /// <summary>
        /// Per-character settings stored with the package instance. overrideWhitelistTags decides
        /// whether whiteListTags here replaces the asset's list in the search.
        /// </summary>
        [Serializable]
        public class ObjectInteractionInstanceData : PackageInstanceData
        {
            // WHITELIST
            public bool overrideWhitelistTags = false;
            public List<AIObjectTag> whiteListTags;

            // BLACKLIST
            public bool overrideBlacklistTags = false;
            public List<AIObjectTag> blacklistTags;

            // AREA
            public PackageArea area = new PackageArea();
            /// <summary>
            /// The schedule is checked in PassesConditions and in every Update. Outside it, the
            /// package releases its object and waits.
            /// </summary>
            public PackageAssetSchedule time = new PackageAssetSchedule();
            // FAIL IF NO OBJECTS
            public bool failPackageIfNoObjects = true;
        }

        /// <summary>
        /// Default whitelist. The search keeps only area objects that match any of these tags,
        /// unless the instance data overrides the list.
        /// </summary>
        public List<AIObjectTag> whiteListTags;
        /// <summary>
        /// When set, targeting an object locks the unlocked doors of the character's home volume.
        /// Releasing the object unlocks only those doors again.
        /// </summary>
        public bool lockHomeWhenInteracting = false;
        public List<AIObjectTag> blacklistTags;
        public bool ownedOnly = false;
        /// <summary>
        /// Copied to the blackboard's DisableDialog key while interacting, and reset to false when
        /// the interaction ends.
        /// </summary>
        public bool disableDialog = false;
        /// <summary>
        /// Copied to the blackboard's DisableGreeting key while interacting, and reset to false
        /// when the interaction ends.
        /// </summary>
        public bool disableGreeting = false;
        /// <summary>
        /// While interacting, a modifier returning zero is registered on the view distance
        /// multiplier. It is removed when the interaction ends.
        /// </summary>
        public bool disableVision = false;
        /// <summary>
        /// While interacting, a modifier returning zero is registered on the hearing distance
        /// multiplier. It is removed when the interaction ends.
        /// </summary>
        public bool disableHearing = false;
        /// <summary>
        /// Eyes close when the interaction starts. They reopen when it ends or when the package is
        /// left.
        /// </summary>
        public bool closeEyes = false;
        [Header("Timings")]
        public float minInteractionTime;
        public float maxInteractionTime;

        /// <summary>
        /// Arrival radius. Update starts the interaction once the character is within
        /// closestDistance + 0.1 of the navigation target, so 0.7 means 0.8 units.
        /// </summary>
        public float closestDistance = 0.7f;

        /// <summary>
        /// When true, objects targeted by another character are skipped in the search. A current
        /// target is also dropped as soon as someone else targets it.
        /// </summary>
        public bool cancelWhenOtherTargets = true;

        [Tooltip("If true, will not interact with areas that are owned by OTHER npcs")]
        public bool avoidOwnedByOthers = true;
        /// <summary>
        /// Seconds to wait before searching again when nothing was targeted or in use, as after a
        /// failed search.
        /// </summary>
        public float rescanIfFailureTime = 2f;

        [Header("Disable")]
        public bool goToRandomPointIfNoObjects = true;
        /// <summary>
        /// Minimum seconds between two random wander destinations.
        /// </summary>
        public float randomPointWaitTime = 10f;

        /// <summary>
        /// Time.time of the last wander attempt, successful or not. -1 means no attempt yet, which
        /// allows the first wander at once.
        /// </summary>
        private float lastRandomPointTime = -1f;

        /// <summary>
        /// Doors this package locked itself, so unlocking never opens doors that were already
        /// locked before.
        /// </summary>
        private List<Door> lockedDoors = new List<Door>();

        // PRIVATE VARIABLES
        private AIObjectComponent targetedAIObject;
        /// <summary>
        /// The object this character has entered and is using. It is set only in StartUsingItem,
        /// from targetedAIObject.
        /// </summary>
        private AIObjectComponent interactingAIObject;
        /// <summary>
        /// Enter point index found by the path search. It is passed to Enter and used to draw the
        /// enter point gizmo.
        /// </summary>
        private int currentEnterIndex;
        /// <summary>
        /// Absolute Time.time deadline for the current walk, interaction or wait. 0 means no
        /// deadline; otherwise Update chooses again once Time.time passes it.
        /// </summary>
        private float changeInteractionTime;
        /// <summary>
        /// Only read by the debugger.
        /// </summary>
        private bool isWandering;
        /// <summary>
        /// Blackboard values saved by OnPause and restored by OnUnPause, only when the pause
        /// happens without an interaction.
        /// </summary>
        private bool disableIdleRotationState;
        private CharacterAvatar.LookAtMode headLookAtMode;
        /// <summary>
        /// The enter point the navigator was sent to. The arrival check measures distance to this
        /// point, not to the object itself.
        /// </summary>
        private Vector3 navigationTargetPosition;
        /// <summary>
        /// Debugger-only flags. foundNoObjects is set after a search returned nothing; failedPath
        /// is set after the path search to a candidate failed.
        /// </summary>
        private bool foundNoObjects;
        private bool failedPath;
        /// <summary>
        /// Every object the manager returned for the area in the last search, before whitelist
        /// filtering. The debug list is built from it.
        /// </summary>
        private List<AIObjectComponent> cachedObjectsInArea;
        /// <summary>
        /// Result of the last search for each object in the area. Unknown is the default and stays
        /// unless a check sets another value. A newly chosen object with a path keeps Unknown,
        /// because Success is set only when the current interaction object is chosen again.
        /// </summary>
        private enum DebugAIObjectStatus
        {
            Unknown,
            Success,
            ChanceFail,
            WhitelistFail,
            BlacklistFail,
            NoPath,
            InUse
        }

        private class DebugAIObject
        {
            public AIObjectComponent component;
            public DebugAIObjectStatus status;
        }
        /// <summary>
        /// Rebuilt on each search when debug tools are enabled. Read by the debugger window and the
        /// runtime gizmos.
        /// </summary>
        private List<DebugAIObject> debugAIObjects = new List<DebugAIObject>();


        // INHERITS
        public new ObjectInteractionInstanceData InstanceData
        {
            // Casts the base field, which holds the type named by PackageInstanceDataType. Any
            // other type makes the cast throw InvalidCastException.
            get { return (ObjectInteractionInstanceData)m_instanceData; }
            set { m_instanceData = value; }
        }
        public override Type PackageInstanceDataType { get { return typeof(ObjectInteractionInstanceData); } }

        // CODE
        public override void OnEnter()
        {
            // Without a navigator, nothing is reset and no search runs. PassesConditions rejects
            // such characters too.
            if (Character.Navigator == null)
            {
                return;
            }

            // Each entry starts with no target, no interaction and no deadline, then searches at
            // once.
            targetedAIObject = null;
            interactingAIObject = null;
            changeInteractionTime = 0;
            navigationTargetPosition = Vector3.zero;
            foundNoObjects = false;
            failedPath = false;

            PickNextAction();
        }

        public override void OnPause()
        {
            // Only when the character is not using an object are the idle-rotation and head-look
            // values saved and replaced with defaults for the pause. During an interaction, the
            // blackboard is left as the interaction set it.
            if (interactingAIObject == null)
            {
                disableIdleRotationState = Blackboard.GetValue<bool>("DisableIdleRotation");
                Blackboard.SetValue<bool>("DisableIdleRotation", false);
                headLookAtMode = Blackboard.GetValue<CharacterAvatar.LookAtMode>("HeadLookAtMode");
                Blackboard.SetValue<CharacterAvatar.LookAtMode>("HeadLookAtMode", CharacterAvatar.LookAtMode.upperbody);
            }
        }

        public override void OnUnPause()
        {
            if (interactingAIObject == null)
            {
                Blackboard.SetValue<bool>("DisableIdleRotation", disableIdleRotationState);
                Blackboard.SetValue<CharacterAvatar.LookAtMode>("HeadLookAtMode", headLookAtMode);
            }
            // Restarts the deadline from the moment of unpausing. It uses the targeted object's
            // maxTimeToRun if not -1, otherwise the interacting object's, otherwise a random
            // interaction time. For example, maxTimeToRun 5 at Time.time 100 gives 105.
            if (targetedAIObject != null && targetedAIObject.maxTimeToRun != -1)
            {
                changeInteractionTime = Time.time + targetedAIObject.maxTimeToRun;
            }
            else if (interactingAIObject != null && interactingAIObject.maxTimeToRun != -1)
            {
                changeInteractionTime = Time.time + interactingAIObject.maxTimeToRun;
            }
            else
            {
                changeInteractionTime = Time.time + UnityEngine.Random.Range(minInteractionTime, maxInteractionTime);
            }
        }


        public override bool PassesConditions(NonPlayerCharacter character)
        {
            if (character.Navigator == null)
            {
                return false;
            }

            // Checks run in order: schedule, area, deadline, object search. The first failing
            // check decides the result.
            if (InstanceData.time != null && InstanceData.time.Success() == false)
            {
                return false;
            }

            // The area is resolved from the character's spawn point and record. No area means the
            // package cannot run.
            if (InstanceData.area.GetArea(CharacterRecord.SpawnPoint.position, Character.Record) == null)
            {
                return false;
            }

            // While a deadline is still running, the package does not pass. The exception is when
            // it is set to wander and the instance does not fail when no objects exist.
            if (changeInteractionTime > 0 && changeInteractionTime > Time.time)
            {
                if (goToRandomPointIfNoObjects == true && InstanceData.failPackageIfNoObjects == false)
                {
                    return true;
                }
                return false;
            }

            // Runs a full random search and discards the chosen object. The search still refreshes
            // cachedObjectsInArea, the debug list and failedPath.
            if (InstanceData.failPackageIfNoObjects == true && CanFindInteractable() == false)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Used by OnEnter and Update to choose what to do next. It only runs the search and
        /// targeting in PickRandomInteractable.
        /// </summary>
        private void PickNextAction()
        {
            PickRandomInteractable();
        }
        private void StartWaitToSearchAgain()
        {
            // The wait length is chosen before the fields below are cleared. After holding a
            // target or interaction, it is a random interaction time; otherwise it is
            // rescanIfFailureTime, for example 2 seconds.
            if (targetedAIObject != null || interactingAIObject != null)
            {
                changeInteractionTime = Time.time + UnityEngine.Random.Range(minInteractionTime, maxInteractionTime);
            }
            else
            {
                changeInteractionTime = Time.time + rescanIfFailureTime;
            }

            if (targetedAIObject != null)
            {
                // Unregisters this character as targeting, so the object no longer reports it to
                // other characters.
                targetedAIObject.AttachedAIObject.StopTargeting(Character);
            }
            targetedAIObject = null;
            if (interactingAIObject != null)
            {
                // interactingAIObject is cleared here, so later code no longer treats the
                // character as interacting.
                interactingAIObject.AttachedAIObject.Exit(Character);
            }
            interactingAIObject = null;
            // Eyes are reopened only when this package is set to close them.
            if (closeEyes)
            {
                Character.avatar.SetEyesOpen(true);
            }
            // Blackboard keys go back to their non-interacting values.
            Blackboard.SetValue<bool>("DisableIdleRotation", false);
            Blackboard.SetValue<bool>("DisableGreeting", false);
            Blackboard.SetValue<bool>("DisableDialog", false);
            Blackboard.SetValue<CharacterAvatar.LookAtMode>("HeadLookAtMode", CharacterAvatar.LookAtMode.upperbody);

            if (disableHearing)
            {
                Character.sensorsController.HearDistanceMultiplier.UnregisterMod(ReturnZero);
            }

            if (disableVision)
            {
                Character.sensorsController.ViewDistanceMultiplier.UnregisterMod(ReturnZero);
            }

            if (lockHomeWhenInteracting)
            {
                // Unlocks only the doors recorded in lockedDoors.
                LockDoorsHome(false);
            }
        }


        /// <summary>
        /// Answers whether a search would succeed. The found object, position and index are thrown
        /// away, but the search's effects on cached and debug state remain.
        /// </summary>
        private bool CanFindInteractable()
        {
            AIObjectComponent interactable;
            Vector3 position;
            int positionIndex;
            return GetRandomInteractable(out interactable, out position, out positionIndex);
        }
        /// <summary>
        /// Searches the area for one object to use. Candidates are rolled at random and removed
        /// when unusable. It returns the first candidate that passes the chance roll, is free and
        /// has a path to an enter point, along with that point and its index. Reselecting the
        /// current interaction object returns it without a path search. A path failure ends the
        /// search with false; an emptied list returns false with null and index -1.
        /// </summary>
        private bool GetRandomInteractable(out AIObjectComponent interactable, out Vector3 position, out int positionIndex)
        {
            // The instance whitelist replaces the asset's list only when overrideWhitelistTags is
            // set.
            List<AIObjectTag> whitelist = InstanceData.overrideWhitelistTags == true ? InstanceData.whiteListTags : whiteListTags;
            // The manager is asked with an empty tag list and the whitelist is applied below. This
            // keeps the unfiltered set in cachedObjectsInArea for debugging.
            cachedObjectsInArea = WorldSingleton<AIObjectManager>.Instance.GetObjectsInArea(InstanceData.area, new List<AIObjectTag>(), Character);
            List<AIObjectComponent> objectsInArea = new List<AIObjectComponent>();
            failedPath = false;
            foreach (var aiObject in cachedObjectsInArea)
            {
                if (aiObject.MatchesAnyTags(whitelist, true))
                {
                    objectsInArea.Add(aiObject);
                }
            }

            // Every object in the area gets a debug entry. Those removed by the whitelist are
            // marked WhitelistFail up front.
            if (BuildSettingsFile.Instance.enableDebugTools)
            {
                debugAIObjects = new List<DebugAIObject>();
                foreach (var aiObject in cachedObjectsInArea)
                {
                    DebugAIObject debugAIObject = new DebugAIObject
                    {
                        component = aiObject,
                    };
                    debugAIObjects.Add(debugAIObject);
                    if (objectsInArea.Contains(aiObject) == false)
                    {
                        debugAIObject.status = DebugAIObjectStatus.WhitelistFail;
                    }
                }
            }

            // Each pass draws uniformly from the remaining candidates. Only removals shrink the
            // list, so the loop ends through a return or an empty list.
            while (objectsInArea.Count > 0)
            {
                AIObjectComponent randomObject = objectsInArea[UnityEngine.Random.Range(0, objectsInArea.Count)];
                // A failed chance roll does not remove the object unless its chance is zero or
                // less, so the loop rolls again until some object passes. For example, a chance
                // of 0.25 passes about one roll in four.
                if (randomObject.selectionChance != 1f && UnityEngine.Random.value > randomObject.selectionChance)
                {
                    if (BuildSettingsFile.Instance.enableDebugTools)
                    {
                        // objectsInArea is drawn from cachedObjectsInArea, so each candidate has a
                        // debug entry to update.
                        var o = debugAIObjects.Single(d => d.component == randomObject);
                        o.status = DebugAIObjectStatus.ChanceFail;
                    }
                    // A chance of zero or less can never pass, so such an object is dropped
                    // instead of being rolled forever.
                    if (randomObject.selectionChance <= 0f)
                    {
                        objectsInArea.Remove(randomObject);
                    }
                    continue;
                }
                // Unity's equality treats destroyed objects as null. Destroyed components, and
                // those without an attached AI object, are dropped.
                if (randomObject == null || randomObject.AttachedAIObject == null)
                {
                    objectsInArea.Remove(randomObject);
                    continue;
                }

                // Choosing the object already in use keeps it. Its own position and the existing
                // enter index are returned, and SetTargetInteractable later returns early for it,
                // so the interaction continues with a new deadline.
                if (interactingAIObject == randomObject)
                {
                    interactable = interactingAIObject;
                    position = interactingAIObject.transform.position;
                    positionIndex = currentEnterIndex;
                    if (BuildSettingsFile.Instance.enableDebugTools)
                    {
                        var o = debugAIObjects.Single(d => d.component == randomObject);
                        o.status = DebugAIObjectStatus.Success;
                    }
                    return true;
                }

                // Objects used by someone else, or targeted by someone else when
                // cancelWhenOtherTargets is set, are removed. They are not rolled again in this
                // search.
                if (randomObject.AttachedAIObject.IsBeingUsedBySomeoneElse(Character) || (cancelWhenOtherTargets && randomObject.AttachedAIObject.IsBeingTargetedBySomeoneElse(Character)))
                {
                    objectsInArea.Remove(randomObject);
                    if (BuildSettingsFile.Instance.enableDebugTools)
                    {
                        var o = debugAIObjects.Single(d => d.component == randomObject);
                        o.status = DebugAIObjectStatus.InUse;
                    }
                    continue;
                }

                interactable = randomObject;
                // The path is searched from the character's position. When the current interaction
                // is a SimpleUtilityInteractable, it starts from the LastEnterPosition that object
                // reports.
                Vector3 goToFromPosition = Character.transform.position;
                if (interactingAIObject != null && interactingAIObject.AttachedAIObject is SimpleUtilityInteractable tempObj)
                {
                    goToFromPosition = tempObj.LastEnterPosition;
                }

                // On success, position and positionIndex hold the enter point and its index from
                // FindEnterPoint.
                if (AIObjectUtility.FindEnterPoint(goToFromPosition, randomObject.AttachedAIObject, Character.Navigator, out position, out positionIndex))
                {
                    return true;
                }
                else
                {
                    // The first candidate without a path ends the whole search. Remaining
                    // candidates are not tried, and failedPath stays set for the debugger.
                    if (BuildSettingsFile.Instance.enableDebugTools)
                    {
                        var o = debugAIObjects.Single(d => d.component == randomObject);
                        o.status = DebugAIObjectStatus.NoPath;
                    }

                    Debug.LogError("ObjectInteractionPackage :: " + Character.characterData.CharName + " could not Path to object " + randomObject.name, randomObject.gameObject);
                    failedPath = true;
                    return false;
                }
            }

            // Reached only after all candidates were removed.
            failedPath = false;
            interactable = null;
            position = Vector3.zero;
            positionIndex = -1;
            return false;
        }
        private void GoToRandomPointInLocation()
        {
            // Uses the same area lookup as PassesConditions. With no area, or no sampled point
            // below, the navigator is stopped. lastRandomPointTime is still set, so the next try
            // waits randomPointWaitTime.
            var area = InstanceData.area.GetArea(CharacterRecord.SpawnPoint.position, Character.Record);
            if (area == null)
            {
                Debug.LogError("ObjectInteractionPackage :: " + Character.characterData.CharName + " could not interact with area, area missing ");
                lastRandomPointTime = Time.time;
                Character.Navigator.IsStopped = true;
                Character.Navigator.UpdateRotation = false;
                isWandering = false;
                return;
            }
            Vector3 position = area.RandomPointInside();
            // The random point is moved onto the navigation surface, within 30 units, before use.
            if (Character.Navigator.SamplePath(position, 30f, out NavigatorHit finalPosition))
            {
                Character.Navigator.UpdateRotation = true;
                // Unlike walking to an object, wandering slows when not facing the destination.
                Character.Navigator.SlowWhenNotFacingTarget = true;
                Character.Navigator.IsStopped = false;
                Character.Navigator.SetDestination(finalPosition.position);
                lastRandomPointTime = Time.time;
                isWandering = true;
            }
            else
            {
                if (area is PackageArea.PackageAreaBox box)
                {
                    // For box areas, the box's position, scale and rotation are logged alongside
                    // the failure.
                    Debug.LogError($"Area: {box.position} {box.scale} {box.rotation}");
                }
                Debug.LogError($"ObjectInteractionPackage :: {Character.characterData.CharName} could not WANDER Path to {position}");
                lastRandomPointTime = Time.time;
                Character.Navigator.IsStopped = true;
                Character.Navigator.UpdateRotation = false;
                isWandering = false;
            }
        }
        private void PickRandomInteractable()
        {
            // GetRandomInteractable can return an object together with false when its path failed.
            // That case goes to the failure branch below.
            bool succeeded = GetRandomInteractable(out var interactableObject, out var pos, out var posIndex);
            // Finding the object already being walked to changes nothing. The walk and its
            // deadline are kept.
            if ((targetedAIObject != null && targetedAIObject == interactableObject)
                || (interactingAIObject != null && targetedAIObject == interactingAIObject))
            {
                return;
            }
            // Failure releases any interaction and target first. Both are null when
            // StartWaitToSearchAgain runs, so the wait is rescanIfFailureTime.
            if (succeeded == false || interactableObject == null)
            {
                foundNoObjects = true;
                failedPath = false;
                if (interactingAIObject != null)
                {
                    interactingAIObject.AttachedAIObject.Exit(Character);
                }
                interactingAIObject = null;
                if (targetedAIObject != null)
                {
                    targetedAIObject.AttachedAIObject.StopTargeting(Character);
                }
                targetedAIObject = null;

                if (goToRandomPointIfNoObjects)
                {
                    // Example: with randomPointWaitTime 10 and the last wander at 100, a failure
                    // at 105 does not wander again, but one at 111 does.
                    if (lastRandomPointTime == -1 || lastRandomPointTime + randomPointWaitTime < Time.time)
                    {
                        GoToRandomPointInLocation();
                    }
                }
                StartWaitToSearchAgain();
                return;
            }
            isWandering = false;

            SetTargetInteractable(interactableObject, pos, posIndex);
            // If the teleport in SetTargetInteractable already started the interaction,
            // targetedAIObject is null here. The random interaction time then replaces the
            // deadline StartUsingItem set.
            if (targetedAIObject != null && targetedAIObject.maxTimeToRun != -1)
            {
                changeInteractionTime = Time.time + targetedAIObject.maxTimeToRun;
            }
            else
            {
                changeInteractionTime = Time.time + UnityEngine.Random.Range(minInteractionTime, maxInteractionTime);
            }
        }
        /// <summary>
        /// Skips the walk by teleporting the character to the enter point and starting the
        /// interaction at once. Returns false, leaving the walk to the caller, in three cases.
        /// These are: the character already auto-teleported; the object is closer than
        /// autoTeleportMinTravelDistance; or the character or the object is nearer the current
        /// camera than its configured distance.
        /// </summary>
        private bool TryTeleportToObject(Vector3 goToPosition)
        {
            if (Character.RanAutoTeleport == true)
            {
                return false;
            }
            if (Vector3.Distance(Character.transform.position, targetedAIObject.transform.position) < RPGBalance.Instance.autoTeleportMinTravelDistance)
            {
                return false;
            }
            if (Vector3.Distance(Character.transform.position, CameraManager.CurrentCamera.transform.position) < RPGBalance.Instance.autoTeleportNPCDistance)
            {
                return false;
            }
            if (Vector3.Distance(targetedAIObject.transform.position, CameraManager.CurrentCamera.transform.position) < RPGBalance.Instance.autoTeleportObjectDistance)
            {
                return false;
            }
            // Teleport the Character
            Debug.Log("Teleporting");
            Character.Navigator.Teleport(goToPosition);
            // The flag is set here and not cleared in this class. A character takes this path once
            // until other code resets it.
            Character.RanAutoTeleport = true;
            StartUsingItem();
            return true;
        }

        /// <summary>
        /// Makes aiObject the walk target. It ends any current interaction and registers targeting.
        /// It then teleports or sets the navigator's destination, and locks home doors if
        /// configured.
        /// </summary>
        private void SetTargetInteractable(AIObjectComponent aiObject, Vector3 goToPosition, int positionIndex)
        {
            // Already using this object, so nothing changes.
            if (interactingAIObject == aiObject)
            {
                return;
            }
            if (interactingAIObject != null)
            {
                // Switching away from an interaction exits it and resets the interaction flags.
                // The deadline it sets is replaced by the caller.
                StartWaitToSearchAgain();
            }
            interactingAIObject = null;

            targetedAIObject = aiObject;
            currentEnterIndex = positionIndex;
            targetedAIObject.AttachedAIObject.StartTargeting(Character);

            if (TryTeleportToObject(goToPosition) == false)
            {
                // Rotation is on and off-facing slowing is off. navigationTargetPosition records
                // the point the arrival check uses.
                Character.Navigator.UpdateRotation = true;
                Character.Navigator.SlowWhenNotFacingTarget = false;
                Character.Navigator.IsStopped = false;
                navigationTargetPosition = goToPosition;
                Character.Navigator.SetDestination(goToPosition);
            }
            if (lockHomeWhenInteracting)
            {
                // StartWaitToSearchAgain above may have unlocked the doors, so they are locked
                // again for the new target.
                LockDoorsHome(true);
            }
        }

        /// <summary>
        /// Locks or unlocks the doors among the ownables of the character's home volume, tracked in
        /// lockedDoors. Example: for a home with door A unlocked and door B locked, locking locks A
        /// and records it. Unlocking then unlocks A and leaves B locked.
        /// </summary>
        private void LockDoorsHome(bool lockDoors)
        {
            RecordSystem.RecordID homeId = Character.Record.GetHome();
            // Characters without a home, or whose home reference has no OwnedStaticsVolume, are
            // left alone.
            if (homeId.IsNull())
            {
                return;
            }
            var homeVolume = WorldSingleton<VolumeReferenceManager>.Instance.GetVolumeWithReference(Character.Record.GetHome())?.GetComponent<OwnedStaticsVolume>();
            if (homeVolume == null)
            {
                return;
            }
            foreach (var ownableObj in homeVolume.OwnablesInVolume)
            {
                if (ownableObj is Door door)
                {
                    if (lockDoors)
                    {
                        // A door is recorded only when this call locked it.
                        if (door.doorLock.locked == false && lockedDoors.Contains(door) == false)
                        {
                            door.doorLock.locked = true;
                            lockedDoors.Add(door);
                        }
                    }
                    else
                    {
                        if (lockedDoors.Contains(door))
                        {
                            door.doorLock.locked = false;
                            lockedDoors.Remove(door);
                        }
                    }
                }
            }
        }

        // OVERRIDES
        public override void DrawDearDebugger(bool active)
        {
            // Shows the schedule, the remaining wait, the current activity and the last search's
            // per-object results.
            if (InstanceData.time.enabled)
            {
                ImGui.Text($"Schedule Time: {InstanceData.time?.ToString()}");
            }
            if (changeInteractionTime != 0 && changeInteractionTime > Time.time)
            {
                ImGui.Text($"Waiting to search again: {(changeInteractionTime - Time.time)}s remaining until next check");
            }
            if (active)
            {
                if (interactingAIObject != null)
                {
                    ImGui.Text($"Interacting With: {interactingAIObject.gameObject.name}");
                }
                else if (targetedAIObject != null)
                {
                    ImGui.Text($"Going to: {targetedAIObject.gameObject.name}");
                }
                else if (isWandering == true)
                {
                    ImGui.Text($"Wandering");
                }
                else
                {
                    ImGui.Text("Doing Nothing");
                }
            }
            if (failedPath == true)
            {
                ImGui.Text($"FAILED PATH");
            }
            // Unity objects convert to false when null or destroyed, so this line shows only when
            // there is neither a target nor an interaction.
            if (interactingAIObject == false && targetedAIObject == false)
            {
                ImGui.Text($"Found No Objects: {foundNoObjects.ToString()}");
            }

            if (ImGui.TreeNode("Objects"))
            {
                foreach (var _object in debugAIObjects)
                {
                    ImGui.Text(_object.component.name + ", " + _object.status.ToString());
                }

                ImGui.TreePop();
            }

        }

        /// <summary>
        /// Releases everything the package holds: blackboard flags, eyes, targeting, the
        /// interaction and its sensor modifiers, navigator slowing and home door locks.
        /// </summary>
        public override void OnLeave()
        {
            // No cleanup is done while the world is quitting or reloading.
            if (WorldSingletonManager.IsQuittingOrReloading == true)
            {
                return;
            }
            Blackboard.SetValue<bool>("DisableIdleRotation", false);
            Blackboard.SetValue<bool>("DisableGreeting", false);
            Blackboard.SetValue<bool>("DisableDialog", false);
            Blackboard.SetValue<CharacterAvatar.LookAtMode>("HeadLookAtMode", CharacterAvatar.LookAtMode.upperbody);
            Character.avatar.SetEyesOpen(true);

            if (targetedAIObject != null)
            {
                targetedAIObject.AttachedAIObject.StopTargeting(Character);
            }
            targetedAIObject = null;
            if (interactingAIObject != null)
            {
                interactingAIObject.AttachedAIObject.Exit(Character);
                // Sensor modifiers are removed here only when an interaction was active.
                // StartUsingItem is the only place that registers them.
                if (disableHearing)
                {
                    Character.sensorsController.HearDistanceMultiplier.UnregisterMod(ReturnZero);
                }
                if (disableVision)
                {
                    Character.sensorsController.ViewDistanceMultiplier.UnregisterMod(ReturnZero);
                }
            }
            interactingAIObject = null;
            Character.Navigator.SlowWhenNotFacingTarget = true;

            if (lockHomeWhenInteracting)
            {
                LockDoorsHome(false);
            }
        }

        /// <summary>
        /// Runs each frame in a fixed order: schedule first, then the deadline or a lost
        /// interaction, then checks on the walk target.
        /// </summary>
        public override void Update()
        {
            // Outside the schedule, everything is released and the wait is restarted every frame
            // until the schedule passes again.
            if (InstanceData.time != null && InstanceData.time.Success() == false)
            {
                StartWaitToSearchAgain();
                return;
            }
            // A passed deadline, or an entered object that no longer reports being used, starts a
            // new choice.
            if ((changeInteractionTime != 0 && Time.time > changeInteractionTime) || (interactingAIObject != null && interactingAIObject.AttachedAIObject.IsBeingUsed == false))
            {
                PickNextAction();
                return;
            }

            if (targetedAIObject != null)
            {
                // A target taken by someone else is released and cleared first. This keeps the new
                // search from holding on to it through the same-target check in
                // PickRandomInteractable.
                if (targetedAIObject.AttachedAIObject.IsBeingUsedBySomeoneElse(Character) || (cancelWhenOtherTargets && targetedAIObject.AttachedAIObject.IsBeingTargetedBySomeoneElse(Character)))
                {
                    targetedAIObject.AttachedAIObject.StopTargeting(Character);
                    targetedAIObject = null;
                    PickNextAction();
                    return;
                }
                // With closestDistance 0.7, arriving within 0.8 units of the enter point starts
                // the interaction.
                if (Vector3.Distance(navigationTargetPosition, Character.transform.position) < closestDistance + 0.1f)
                {
                    StartUsingItem();
                }
            }
        }
        /// <summary>
        /// Needs a non-null targetedAIObject. It enters the object at the stored enter index, moves
        /// it to interactingAIObject and releases targeting, so the object counts as used rather
        /// than targeted. The deadline here is always a random interaction time. The interaction's
        /// blackboard, sensor and eye settings are then applied.
        /// </summary>
        private void StartUsingItem()
        {
            targetedAIObject.AttachedAIObject.Enter(Character, currentEnterIndex);
            interactingAIObject = targetedAIObject;
            targetedAIObject.AttachedAIObject.StopTargeting(Character);
            targetedAIObject = null;
            changeInteractionTime = Time.time + UnityEngine.Random.Range(minInteractionTime, maxInteractionTime);

            Blackboard.SetValue<bool>("DisableIdleRotation", true);
            Blackboard.SetValue<bool>("DisableGreeting", disableGreeting);
            Blackboard.SetValue<bool>("DisableDialog", disableDialog);
            Blackboard.SetValue<CharacterAvatar.LookAtMode>("HeadLookAtMode", interactingAIObject.AttachedAIObject.LookAtMode);

            if (disableHearing)
            {
                Character.sensorsController.HearDistanceMultiplier.RegisterMod(ReturnZero);
            }

            if (disableVision)
            {
                Character.sensorsController.ViewDistanceMultiplier.RegisterMod(ReturnZero);
            }

            if (closeEyes)
            {
                Character.avatar.SetEyesOpen(false);
            }
        }

        /// <summary>
        /// Multiplier modifier that zeroes a sensor distance. Because it is a named instance
        /// method, RegisterMod and UnregisterMod receive equal delegates.
        /// </summary>
        private float ReturnZero(float inputValue)
        {
            return 0f;
        }

        /// <summary>
        /// Draws the area in cyan and the used object in green. A target gets its enter point and
        /// the line to it in yellow. Each object from the last search is labelled with its status,
        /// in green only for Success.
        /// </summary>
        public override void DrawRuntimeGizmos()
        {
            if (InstanceData.area != null)
            {
                InstanceData.area.DrawRuntimeGizmo(CharacterRecord.SpawnPoint.position, Character.Record, Color.cyan);
            }

            if (interactingAIObject != null)
            {
                Drawing.Draw.ingame.WireSphere(interactingAIObject.transform.position, 0.2f, Color.green);
            }
            else if (targetedAIObject != null)
            {
                Drawing.Draw.ingame.WireSphere(targetedAIObject.AttachedAIObject.GetEnterPoint(currentEnterIndex), 0.2f, Color.yellow);
                Drawing.Draw.ingame.Line(Character.EyePosition, navigationTargetPosition, Color.yellow);
            }
            if (debugAIObjects != null)
            {
                foreach (var _object in debugAIObjects)
                {
                    if (_object.status != DebugAIObjectStatus.Success)
                    {
                        Drawing.Draw.ingame.SphereOutline(_object.component.transform.position, 0.1f, Color.red);
                        Drawing.Draw.ingame.Label2D(_object.component.transform.position, _object.status.ToString(), Color.red);
                    }
                    else
                    {
                        Drawing.Draw.ingame.SphereOutline(_object.component.transform.position, 0.1f, Color.green);
                        Drawing.Draw.ingame.Label2D(_object.component.transform.position, _object.status.ToString(), Color.green);
                    }
                }
            }
        }

        /// <summary>
        /// Draws from the instanceData argument instead of InstanceData. The cast requires an
        /// ObjectInteractionInstanceData.
        /// </summary>
        public override void DrawEditorGizmos(Vector3 spawnPoint, RecordSystem.CharacterRecord characterRecord, PackageInstanceData instanceData)
        {
            ((ObjectInteractionInstanceData)instanceData).area.DrawEditorGizmo(spawnPoint, characterRecord, Color.cyan, name);
        }
    }
}
