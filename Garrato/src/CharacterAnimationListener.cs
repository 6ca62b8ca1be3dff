/*
 * Holds an avatar component and a character reference, both assigned from outside.
 */
using UnityEngine;

namespace Garrato
{
    public class CharacterAnimationListener : MonoBehaviour
    {
        public Garrato.Avatar.AvatarComponent avatar;
        public CharacterBase character;
    }
}
