using Garrato.RecordSystem;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// <para>Makes statics inside the attached volume owned and locked when the game starts. <br></br>
    /// Currently only doors and containers can "lock", and only containers can be owned. This is hard <br></br>
    /// coded for no real reason outside doesn't having knowledge of unkown statics and their requirements.</para>
    /// <para>This should also only be used for NPC factions, as the player starts without factions and will not patch states at game start.</para>
    /// </summary>
    [RequireComponent(typeof(VolumeVisual))]
    [RequireComponent(typeof(VolumeReferenceComponent))]
    public class OwnedStaticsVolume : MonoBehaviour, VolumeVisual.IVolumeVisual
    {
        [Serializable]
        public class IgnoredStaticObject
        {
            public GameObject modifyObject;
            public bool doNotApplyOwnership = true;
            public bool doNotApplyKey = true;
        }
        //Add statics to ignore
        [SerializeField]
        private List<IgnoredStaticObject> ignoreOwnables = new List<IgnoredStaticObject>();
        [SerializeField]
        private bool enableNPCLocking = true;

        private List<IOwnable> cachedOwnables;
        private Vector3 cachedPosition;
        private Vector3 cachedScale;
        private Quaternion cachedRotation;

        public VolumeReferenceComponent VolumeReference => GetComponent<VolumeReferenceComponent>();
        public VolumeRecord VolumeRecord => VolumeReference?.recordReference?.GetRecord<VolumeRecord>();
        Color VolumeVisual.IVolumeVisual.VolumeColor => new Color(1, 1, 0, 1);

        public List<IOwnable> OwnablesInVolume
        {
            get
            {
                if (cachedOwnables == null)
                {
                    // The lazy cache applies the same-scene filter, but RescanOwnables does not,
                    // so a rescan can include objects from other loaded scenes.
                    cachedOwnables = GetObjectsInBounds(applyFilters: true);
                }
                return cachedOwnables;
            }
        }

        public void RescanOwnables()
        {
            cachedOwnables = GetObjectsInBounds(applyFilters: false);
        }

        public void ApplyToObjects()
        {
            // The record is required before any state is cached or changes are made; a broken
            // reference leaves all objects untouched.
            if (VolumeReference.recordReference.GetRecord<VolumeRecord>() == null)
            {
                Debug.Log("Volume Reference has broken volume record reference", gameObject);
                return;
            }
            cachedPosition = transform.position;
            cachedScale = transform.lossyScale;
            cachedRotation = transform.rotation;
            VolumeRecord record = VolumeRecord;
            foreach (IOwnable ownable in OwnablesInVolume)
            {
                // The cast assumes every IOwnable is a MonoBehaviour, which holds here because the
                // list comes from GetComponents.
                IgnoredStaticObject ignored = GetMatchingIgnoreObject(((MonoBehaviour)ownable).gameObject);
                if (ignored == null || !ignored.doNotApplyOwnership)
                {
                    //Ownership
                    List<RecordReference> ownershipsChars = ownable.OwnedObject.characterOwners;
                    // RecordReference is compared with Contains, so duplicates are avoided only as
                    // far as its equality matches by ID.
                    foreach (RecordID characterID in record.OwningCharacters)
                    {
                        RecordReference characterReference = new RecordReference(characterID);
                        if (!ownershipsChars.Contains(characterReference))
                        {
                            ownershipsChars.Add(characterReference);
                        }
                    }
                    ownable.OwnedObject.characterOwners = ownershipsChars;
                    List<Faction> ownershipFactions = ownable.OwnedObject.factionOwners;
                    foreach (Faction faction in record.OwningFactions)
                    {
                        if (!ownershipFactions.Contains(faction))
                        {
                            ownershipFactions.Add(faction);
                        }
                    }
                    ownable.OwnedObject.factionOwners = ownershipFactions;
                }
                if (ignored == null || !ignored.doNotApplyKey)
                {
                    //Locks
                    if (ownable is Door door)
                    {
                        // Keys are added only to locks that are already locked; this volume never
                        // locks anything itself.
                        if (door.doorLock.locked)
                        {
                            // AddRange does not check for duplicates, so running ApplyToObjects
                            // more than once repeats the keys.
                            door.doorLock.keys.AddRange(record.Keys);
                        }
                    }
                    else if (ownable is StaticContainer container)
                    {
                        if (container.containerLock.locked)
                        {
                            container.containerLock.keys.AddRange(record.Keys);
                        }
                    }
                }
            }
        }

        private void Start()
        {
            if (VolumeReference != null &&
                VolumeReference.enableRecord &&
                VolumeReference.recordReference != null)
            {
                //Now patching should happen on a enter volume basis so most statics will be loaded.....
                //There is still a concern about potentially locking a loaded object for a state change that was not applied however....
                ApplyToObjects();
            }
        }

        /// <summary>
        /// Gets all objects in the volume with ownable components.
        /// </summary>
        private List<IOwnable> GetObjectsInBounds(bool applyFilters)
        {
            List<IOwnable> objects = new List<IOwnable>();
            // At runtime, only GUID-registered objects are scanned; in the editor, every
            // GuidComponent in the open scenes is found instead.
            if (Application.isPlaying)
            {
                foreach (KeyValuePair<string, GuidComponent> item in GuidComponentRegistrar.RegisteredComponents)
                {
                    if (item.Value != null)
                    {
                        objects.AddRange(item.Value.GetComponents<IOwnable>());
                    }
                }
            }
            else
            {
                foreach (GuidComponent item in FindObjectsOfType<GuidComponent>())
                {
                    objects.AddRange(item.GetComponents<IOwnable>());
                }
            }

            List<IOwnable> filteredObjects = new List<IOwnable>();
            foreach (IOwnable ownable in objects)
            {
                if (applyFilters && ((MonoBehaviour)ownable).gameObject.scene != gameObject.scene)
                    continue;
                // Only the object's pivot position is tested against the oriented box, not its
                // bounds.
                if (!VolumeVisual.PointInOABB(((MonoBehaviour)ownable).transform.position, transform))
                    continue;
                filteredObjects.Add(ownable);
            }

            return filteredObjects;
        }

        /// <summary>
        /// Check if the modified GameObject has "override" data in the volume.
        /// </summary>
        private IgnoredStaticObject GetMatchingIgnoreObject(GameObject gameObject)
        {
            foreach (IgnoredStaticObject ignored in ignoreOwnables)
            {
                // Matching is by GameObject reference, so an ignore entry affects only that exact
                // object and not its children.
                if (ignored.modifyObject == gameObject)
                {
                    return ignored;
                }
            }
            return null;
        }

        private void OnDrawGizmosSelected()
        {
            VolumeRecord record = VolumeRecord;
            if (VolumeReference.enableRecord)
            {
            }
        }
    }
}
