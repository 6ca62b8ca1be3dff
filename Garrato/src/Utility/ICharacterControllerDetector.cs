/*
 * Receives a Unity ControllerColliderHit from a character controller collision.
 */
using UnityEngine;

namespace Garrato.Utility
{
    public interface ICharacterControllerDetector
    {
        void CharacterControllerHit(ControllerColliderHit hit);
    }
}
