/*
 * Empty component with no members or behaviour.
 */
using UnityEngine;

namespace Garrato
{
    public class StreamedObject : MonoBehaviour
    {
    }

}
