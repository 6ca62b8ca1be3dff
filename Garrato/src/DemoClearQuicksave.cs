/*
 * When it starts, deletes every save through the global save manager.
 */
using UnityEngine;

namespace Garrato
{
    public class DemoClearQuicksave : MonoBehaviour
    {
        public void Start()
        {
            GlobalSaveManager.Instance.DeleteAllSaves();
        }
    }
}
