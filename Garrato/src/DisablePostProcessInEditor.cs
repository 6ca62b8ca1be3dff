/*
 * Component with an empty body; it defines no fields or methods.
 */
using UnityEngine;

namespace Garrato
{
    public class DisablePostProcessInEditor : MonoBehaviour
    {
    }
}
