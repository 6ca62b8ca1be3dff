using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// A component that exists once for the whole run: Instance is the one that woke up first, or
    /// the one found in the loaded scenes, or a new one on its own object. It survives scene loads.
    /// </summary>
    public class MonoBehaviourSingleton<T> : MonoBehaviour where T : MonoBehaviourSingleton<T>
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<T>();
                    if (instance == null)
                    {
                        instance = new GameObject(typeof(T).Name).AddComponent<T>();
                    }
                }
                return instance;
            }
        }

        protected virtual void Awake()
        {
            if (instance != null && instance != this)
            {
                Destroy(gameObject);
                return;
            }
            instance = (T)this;
            if (transform.parent == null)
            {
                DontDestroyOnLoad(gameObject);
            }
            SingletonAwakened();
        }

        /// <summary>
        /// Called once, when this component becomes the instance.
        /// </summary>
        protected virtual void SingletonAwakened()
        {
        }
    }
}
