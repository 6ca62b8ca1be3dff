// Stand-in for Unity's MeshCollider (its shape is the box of the mesh bounds).
using System;

namespace UnityEngine
{
    /// <summary>Treated as the box of its mesh's bounds (convex or not).</summary>
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
        public MeshColliderCookingOptions cookingOptions { get; set; } = MeshColliderCookingOptions.CookForFasterSimulation | MeshColliderCookingOptions.EnableMeshCleaning | MeshColliderCookingOptions.WeldColocatedVertices | MeshColliderCookingOptions.UseFastMidphase;
        internal override PhysicsShape GetShape()
        {
            if (sharedMesh == null) return base.GetShape();
            Bounds b = sharedMesh.bounds;
            return PhysicsShape.Box(WorldPoint(b.center), Vector3.Scale(b.extents, AbsScale), transform.rotation);
        }
    }

    [Flags]
    public enum MeshColliderCookingOptions { None = 0, CookForFasterSimulation = 2, EnableMeshCleaning = 4, WeldColocatedVertices = 8, UseFastMidphase = 16 }

}
