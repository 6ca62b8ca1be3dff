/*
 * Declares an empty component with no fields or behavior.
 */
using UnityEngine;

namespace Garrato
{
    public class PostProcessingLayerQuality : MonoBehaviour
    {

    }
}
