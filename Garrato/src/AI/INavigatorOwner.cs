/*
 * Exposes the physics setup a navigator owner supplies, namely the physics type, gravity, rigid
 * body mass and collider height, radius and center, together with the Navigator itself.
 */
using UnityEngine;

namespace Garrato.AI
{
    public interface INavigatorOwner
    {
        Navigator.NavigatorPhysicsType PhysicsType { get; }
        bool EnableGravity { get; }
        float RigidBodyMass { get; }
        bool EnableCollider { get; }
        float ColliderHeight { get; }
        float ColliderRadius { get; }
        Vector3 ColliderCenter { get; }

        Navigator Navigator { get; }
    }
}
