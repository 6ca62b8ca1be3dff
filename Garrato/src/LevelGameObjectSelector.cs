/*
 * Turns GameObjects on and off from a level. Entries are visited in list order; an entry enables
 * its objects when the level reaches its minLevel, and otherwise disables them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    public class LevelGameObjectSelector : MonoBehaviour, ILeveledComponent
    {
        public List<LeveledGameObject> leveledGameObjects;

        public bool enableOnlyOne = true;

        [System.Serializable]
        public class LeveledGameObject
        {
            public float minLevel;
            public List<GameObject> objectsToEnable;
        }
        void ILeveledComponent.SetLevel(float level)
        {
            bool enabledOne = false;
            foreach (var lo in leveledGameObjects)
            {
                if(level >= lo.minLevel)
                {
                    // With enableOnlyOne, the first qualifying entry in list order wins, not the
                    // highest: minLevels 0, 5 and 10 at level 7 enable the 0 entry and disable the
                    // other two.
                    if(!enabledOne || !enableOnlyOne)
                    {
                        enabledOne = true;
                        foreach (var obj in lo.objectsToEnable)
                        {
                            obj?.SetActive(true);
                        }
                        continue;
                    }
                }

                foreach (var obj in lo.objectsToEnable)
                {
                    obj?.SetActive(false);
                }
            }
        }
    }
}
