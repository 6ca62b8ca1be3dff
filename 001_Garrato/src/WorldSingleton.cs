using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// Declares no members; its behaviour comes entirely from MonoBehaviour.
    /// </summary>
    public class WorldSingleton : MonoBehaviour
    {
        
    }
}
