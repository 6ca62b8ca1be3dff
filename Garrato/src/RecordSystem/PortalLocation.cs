/*
 * A resolved destination: position, rotation and map data. The constructor taking a map ID looks
 * the map up only while the application is playing; in edit mode mapdata stays null.
 */
using System;
using Garrato.Utility;
using UnityEngine;

namespace Garrato.RecordSystem
{
    [Serializable]
    public class PortalLocation
    {
        public Vector3 position;
        public Quaternion rotation;
        public MapData mapdata;

        public PortalLocation(Vector3 position, Quaternion rotation, MapData mapdata)
        {
            this.position = position;
            this.rotation = rotation;
            this.mapdata = mapdata;
        }

        public PortalLocation(Vector3 position, Quaternion rotation, string mapID)
        {
            this.position = position;
            this.rotation = rotation;
            if (Application.isPlaying)
                mapdata = WorldManager.instance.worldData.GetMapById(mapID);
            else
                mapdata = null;
        }
    } 
}
