using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// Declares no members; its behaviour comes entirely from MonoBehaviour.
    /// </summary>
    public class WorldSingleton : MonoBehaviour
    {
        
    }

    /// <summary>
    /// A manager that lives in the world scene: Instance is the component that woke up last, or
    /// the one found in the loaded scenes.
    /// </summary>
    public class WorldSingleton<T> : WorldSingleton where T : WorldSingleton
    {
        protected static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null && !IsQuittingOrReloading)
                {
                    instance = FindObjectOfType<T>();
                }
                return instance;
            }
            protected set
            {
                instance = value;
            }
        }

        public static bool IsQuittingOrReloading => WorldSingletonManager.IsQuittingOrReloading;

        protected virtual void Awake()
        {
            instance = this as T;
        }
    }
}
