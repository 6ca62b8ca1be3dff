/*
 * Component with no members; it adds no behavior of its own.
 */
using UnityEngine;
using Garrato;

namespace Garrato
{
    public class DisableAutoCell : MonoBehaviour { }
}
