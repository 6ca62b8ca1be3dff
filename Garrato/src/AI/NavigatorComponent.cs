/*
 * Runs a Navigator asset for any GameObject by owning its own copy of it. Start clones the
 * serialized asset so each object gets separate navigator state, and initializes the clone with
 * this component as its owner. The explicit INavigatorOwner members hand the navigator the physics
 * and collider settings set in the inspector. Each frame, Update is forwarded to the clone.
 */
using UnityEngine;

namespace Garrato.AI
{
    public class NavigatorComponent : MonoBehaviour, INavigatorOwner
    {
        [SerializeField] Navigator navigatorAsset;
        [SerializeField] Navigator.NavigatorPhysicsType physicsType;
        [SerializeField] bool enableGravity;
        [SerializeField] float rigidBodyMass;
        [SerializeField] bool enableCollider;
        [SerializeField] float colliderHeight;
        [SerializeField] float colliderRadius;
        [SerializeField] Vector3 colliderCenter;

        Navigator INavigatorOwner.Navigator => instancedNavigator;
        Navigator.NavigatorPhysicsType INavigatorOwner.PhysicsType => physicsType;
        bool INavigatorOwner.EnableGravity => enableGravity;
        float INavigatorOwner.RigidBodyMass => rigidBodyMass;
        bool INavigatorOwner.EnableCollider => enableCollider;
        float INavigatorOwner.ColliderHeight => colliderHeight;
        float INavigatorOwner.ColliderRadius => colliderRadius;
        Vector3 INavigatorOwner.ColliderCenter => colliderCenter;
        
        Navigator instancedNavigator;

        void Start()
        {
            instancedNavigator = Instantiate(navigatorAsset);
            instancedNavigator.Init(this, gameObject);
        }

        void Update()
        {
            instancedNavigator?.Update();
        }
    }
}
