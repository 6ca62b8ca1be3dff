/*
 * Box-shaped world volume listing its owning characters, owning factions and key items. NPCRecord
 * hands these keys to characters that own the volume. Contains maps a point into the box's local
 * space, where the box is the unit cube centred on the origin.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.RecordSystem
{
    public class VolumeRecord : InstanceRecord
    {
        [SerializeField]
        private List<RecordID> owningCharacters = new List<RecordID>();

        [SerializeField]
        private List<Faction> owningFactions = new List<Faction>();

        [SerializeField]
        private List<Garrato.Item.ItemData> keys = new List<Garrato.Item.ItemData>();

        public string friendlyName;

        [SerializeField]
        private bool isPublic;
        public bool IsPublic => isPublic;
        public List<Faction> OwningFactions => owningFactions;
        public List<Garrato.Item.ItemData> Keys => keys;
        public List<RecordID> OwningCharacters => owningCharacters;

        public override string GetFriendlyName()
        {
            return friendlyName;
        }

        /// <summary>
        /// With position (10,0,0), scale (4,2,4) and no rotation, (11,0,0) maps to (0.25,0,0) and
        /// lies inside, while (13,0,0) maps to 0.75 and lies outside the ±0.5 extent.
        /// </summary>
        public bool Contains(Vector3 position)
        {
            var matrix = UnityEngine.Matrix4x4.TRS(this.transform.position, Quaternion.Euler(this.transform.rotation.eulerAngles), this.transform.scale);
            position = matrix.inverse.MultiplyPoint(position);

            return new Bounds(Vector3.zero, Vector3.one).Contains(position);
        }

        /// <summary>
        /// The character and key lists are cloned, but the transform and faction list are shared
        /// with the source record.
        /// </summary>
        public override Record Copy()
        {
            return new VolumeRecord()
            {
                transform = this.transform,
                label = this.label,
                id = this.id,
                friendlyName = this.friendlyName,
                owningCharacters = owningCharacters == null ? new List<RecordID>() : new List<RecordID>(owningCharacters),
                isPublic = this.isPublic,
                keys = keys == null ? new List<Garrato.Item.ItemData>() : new List<Garrato.Item.ItemData>(keys),
                owningFactions = this.owningFactions
            };
        }

        public override bool EnableReverseProxy() => true;
    }
}
