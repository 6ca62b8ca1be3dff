/*
 * Marker component holding a single flag, actAsTerrain, which defaults to true.
 */
using UnityEngine;

namespace Garrato
{
    public class NPCVolumeSurface : MonoBehaviour
    {
        public bool actAsTerrain = true;
    }

}
