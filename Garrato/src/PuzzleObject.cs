/*
 * An empty MonoBehaviour base that marks puzzle objects, so switches can list them and check each
 * one for ISwitchable.
 */
using UnityEngine;

namespace Garrato
{
    public class PuzzleObject : MonoBehaviour
    {
    }
}
