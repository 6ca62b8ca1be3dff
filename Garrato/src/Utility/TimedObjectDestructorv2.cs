using UnityEngine;

namespace Garrato.Utility
{
    /// <summary>
    /// Destroys its game object <see cref="timeOut"/> seconds after it starts. The time can be set
    /// right after AddComponent, since the countdown only starts in Start.
    /// </summary>
    public class TimedObjectDestructorv2 : MonoBehaviour
    {
        public float timeOut = 1f;

        private float destroyTime;

        private void Start()
        {
            destroyTime = Time.time + timeOut;
        }

        private void Update()
        {
            if (Time.time >= destroyTime)
            {
                Destroy(gameObject);
            }
        }
    }
}
