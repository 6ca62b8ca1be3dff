/*
 * Level setting that is either fixed or derived from a map cell's level plus an offset, and never
 * below 1. SetValue switches it to fixed mode.
 */
using System;
using UnityEngine;

namespace Garrato
{
    [Serializable]
    public class LevelValue
    {
        [SerializeField]
        public int addValue;

        [SerializeField]
        public bool automatic = true;

        [SerializeField]
        public int value = 1;

        public LevelValue()
        {

        }

        public LevelValue(int value)
        {
            SetValue(value);
        }

        public void SetValue(int value)
        {
            automatic = false;
            this.value = value;
        }

        /// <summary>
        /// Uses the loaded map, so it throws outside play mode or when no map is loaded.
        /// </summary>
        public int GetValue(Vector3 position)
        {
            if (!Application.isPlaying)
            {
                throw new Exception("Cannot get level using loaded map outside of playmode");
            }

            if (WorldManager.instance.currentMap == null)
            {
                throw new Exception("Cannot get level using loaded map when loaded map is null");
            }
            return GetValue(WorldManager.instance.currentMap.GetCellByGlobalPosition(position));
        }

        /// <summary>
        /// Uses the given map's closest cell, so it does not depend on a loaded map.
        /// </summary>
        public int GetValue(Vector3 position, MapData map)
        {
            return GetValue(map.GetClosestCellByGlobalPosition(position, false));
        }

        /// <summary>
        /// Automatic mode adds addValue to the cell level, and manual mode uses value. Example:
        /// cell level 3 with addValue -5 gives -2, clamped to 1.
        /// </summary>
        public int GetValue(CellData cell)
        {
            int realValue;

            if (automatic)
            {
                if (cell == null)
                {
                    // With no cell, the base level is 1. Example: addValue 4 gives 5.
                    return Math.Max(1, 1 + addValue);
                }

                realValue = cell.cellSettings.level + addValue;
            }
            else
            {
                realValue = value;
            }

            if (realValue < 1)
            {
                return 1;
            }

            return realValue;
        }
    }
}
