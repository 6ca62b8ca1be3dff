/*
 * Unity calls OnControllerColliderHit here when this object's CharacterController hits a collider
 * while moving. The hit is forwarded to an ICharacterControllerDetector on the struck object, if
 * it has one.
 */
using UnityEngine;

namespace Garrato.Utility
{
    public class CharacterControllerEmitter : MonoBehaviour
    {
        void OnControllerColliderHit(ControllerColliderHit hit)
        {
            ICharacterControllerDetector detector = hit.gameObject.GetComponent<ICharacterControllerDetector>();
            if (detector != null)
            {
                detector.CharacterControllerHit(hit);
            }
        }
    }
}
