/*
 * Pairs a position with the map it belongs to. A null map marks the value as empty, which is what
 * Null, Clear and default construction all produce.
 */
using UnityEngine;

namespace Garrato {
    [System.Serializable]
    public struct WorldPosition {
        public MapData map;
        public Vector3 position;

        public WorldPosition(Vector3 position, MapData map) {
            this.position = position;
            this.map = map;
        }

        public WorldPosition(RecordSystem.InstanceTransform instanceTransform) {
            position = instanceTransform.position;
            map = instanceTransform.GetMapData();
        }

        public void Clear() {
            map = null;
            position = Vector3.zero;
        }

        public static WorldPosition Null {
            get {
                return new WorldPosition();
            }
        }

        public bool IsNull {
            get {
                // Only the map is checked, so a zero position on a real map still counts as set.
                return map == null;
            }
        }
    }
}
