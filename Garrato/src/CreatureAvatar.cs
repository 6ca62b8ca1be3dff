/*
 * Declares an AvatarComponent subclass for creatures that adds no members.
 */
using UnityEngine;
using Garrato.Avatar;

namespace Garrato
{
    namespace Creature
    {
        public class CreatureAvatar : AvatarComponent
        {

        }
    }
}
