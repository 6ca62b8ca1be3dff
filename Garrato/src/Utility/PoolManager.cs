using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Utility
{
    /// <summary>
    /// Reuses instances of prefabs: released objects are deactivated and kept under a hidden pool
    /// object, and the next request for the same prefab takes one of them instead of instantiating.
    /// </summary>
    [ScanClassForReload]
    public static class PoolManager
    {
        [ClearOnReload(true)]
        private static Dictionary<Object, Stack<GameObject>> pools = new Dictionary<Object, Stack<GameObject>>();

        [ClearOnReload(true)]
        private static Dictionary<GameObject, Object> prefabOfInstance = new Dictionary<GameObject, Object>();

        [ClearOnReload]
        private static Transform poolRoot;

        /// <summary>
        /// An instance of <paramref name="prefab"/>: a released one when the pool has any, otherwise a
        /// new one. A reused instance keeps the active state and parent it was released with, so the
        /// caller places and activates it.
        /// </summary>
        public static Object CreateObject(Object prefab)
        {
            if (prefab == null) return null;

            Stack<GameObject> pool;
            if (pools.TryGetValue(prefab, out pool))
            {
                while (pool.Count > 0)
                {
                    GameObject pooled = pool.Pop();
                    // Pooled objects destroyed with their scene are skipped.
                    if (pooled != null) return pooled;
                }
            }

            Object created = Object.Instantiate(prefab);
            GameObject go = created as GameObject;
            if (go == null && created is Component) go = ((Component)created).gameObject;
            if (go != null) prefabOfInstance[go] = prefab;
            return created;
        }

        /// <summary>
        /// Returns an object made by <see cref="CreateObject"/> to its pool. Objects that did not come
        /// from the pool are destroyed.
        /// </summary>
        public static void ReleaseObject(GameObject obj)
        {
            if (obj == null) return;

            Object prefab;
            if (!prefabOfInstance.TryGetValue(obj, out prefab))
            {
                Object.Destroy(obj);
                return;
            }

            obj.SetActive(false);
            obj.transform.SetParent(GetPoolRoot(), false);

            Stack<GameObject> pool;
            if (!pools.TryGetValue(prefab, out pool))
            {
                pool = new Stack<GameObject>();
                pools[prefab] = pool;
            }
            if (!pool.Contains(obj)) pool.Push(obj);
        }

        private static Transform GetPoolRoot()
        {
            if (poolRoot == null)
            {
                GameObject root = new GameObject("Pool");
                Object.DontDestroyOnLoad(root);
                poolRoot = root.transform;
            }
            return poolRoot;
        }
    }
}
