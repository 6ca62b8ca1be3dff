/*
 * An empty MonoBehaviour with no fields or methods of its own.
 */
using UnityEngine;

namespace Garrato.Avatar
{
    public class AvatarDataSave : MonoBehaviour
    {
    }
}
