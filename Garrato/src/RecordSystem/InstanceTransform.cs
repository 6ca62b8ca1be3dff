/*
 * Placement of an instance: position, rotation, scale and the ID of its map. GetMapData looks the
 * map up through the world manager at call time, and Copy returns an independent object with the
 * same values.
 */
using System;
using UnityEngine;

namespace Garrato.RecordSystem
{
    [Serializable]
    public class InstanceTransform
    {
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 scale;
        public string mapID;

        public MapData GetMapData()
        {
            return WorldManager.instance.worldData.GetMapById(mapID);
        }

        public InstanceTransform Copy()
        {
            return new InstanceTransform()
            {
                position = this.position,
                rotation = this.rotation,
                scale = this.scale,
                mapID = this.mapID,
            };
        }
    }
}
