/*
 * Merges the meshes, and optionally the colliders, of a GameObject hierarchy into new objects,
 * then destroys or deactivates the source. It runs either when a prefab cell is generated, where
 * each merged renderer also gets a MeshSerializer that stores its mesh, or in Start when
 * mergeOnPlay is set. Generate picks one of two paths. With mergeMeshes and preserveHierarchy it
 * clones the hierarchy and merges inside the clone. Otherwise it merges from the source directly
 * and can rebuild colliders under the result, either copied one per object or grouped by rotation.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
	public class ObjectCombiner : MonoBehaviour, IPrefabCellObject
	{
		public bool mergeMeshes = true;
		public bool mergeOnlyStaticMeshes = true;
		public bool preserveHierarchy = true;
		public bool mergeCollision = true;
		public bool duplicateCollision = false;
		public bool mergeOnPrefabPack = true;
		public bool mergeOnPlay = false;

		int IPrefabCellObject.PrefabCellGenerationOrder => 50;

        void IPrefabCellObject.OnPrefabCellGenerate()
        {
			if (mergeOnPrefabPack)
			{
				// Passing true removes the source, so only the merged result stays in the
				// generated cell; a null result means nothing was merged and no serializer is
				// added.
				MeshRenderer[] renderers = Generate(true);

				if (renderers == null)
				{
					return;
				}

				foreach (MeshRenderer renderer in renderers)
				{
					MeshSerializer serializer = renderer.gameObject.AddComponent<MeshSerializer>();
					serializer.SerializeMesh();
                }
			}
        }

        void Start()
		{
			if (mergeOnPlay)
			{
				Generate(false);
			}
		}

		private CombineInstance CreateCombineInst(Mesh mesh, MeshFilter filter)
		{
			// Pairs a mesh with its filter's local-to-world matrix so a combine call can place it
			// in world space.
			CombineInstance combine = new CombineInstance();
			combine.mesh = mesh;
			combine.transform = filter.transform.localToWorldMatrix;
			return combine;
		}

		public MeshRenderer[] Generate(bool destroyOld)
		{
			if (mergeMeshes && preserveHierarchy)
			{
				return GenerateWithPreserving(destroyOld);
			}

			return GenerateWithoutPreserving(destroyOld);
		}

		private MeshRenderer[] GenerateWithPreserving(bool destroyOld)
		{
			// Instantiate copies the whole hierarchy including this component, so mergeOnPlay is
			// cleared on the clone to stop its Start from merging a second time.
			GameObject resultObject = GameObject.Instantiate(gameObject);
			resultObject.GetComponent<ObjectCombiner>().mergeOnPlay = false;

			if (gameObject.transform.parent != null)
			{
				resultObject.transform.parent = gameObject.transform.parent;
			}

			// Assigning the parent keeps the world pose, so the local transform is reset
			// afterwards. This places the clone at its parent's origin, or the world origin with
			// no parent, with no rotation and unit scale.
			resultObject.transform.localPosition = Vector3.zero;
			resultObject.transform.localRotation = Quaternion.Euler(Vector3.zero);
			resultObject.transform.localScale = Vector3.one;

			// Instantiate appends "(Clone)" to the name, so the source's name is copied back.
			resultObject.name = name;

			MeshRenderer[] renderers;

			GameObject resultMesh = MeshCombiner.MergeMeshes(resultObject, true, mergeOnlyStaticMeshes, out renderers);

			// When no meshes were found the clone is thrown away and the source is left untouched.
			if (resultMesh == null)
            {
				if (Application.isPlaying)
				{
					Destroy(resultObject);
				}
				else
				{
					DestroyImmediate(resultObject);
				}

				Debug.LogWarning("Could not merge, no meshes found");
				return null;
            }

			resultMesh.transform.parent = resultObject.transform;

			// The renderers and filters reported by MergeMeshes are removed. The clone's other
			// components, such as colliders, stay in place, and the merged mesh is an extra child;
			// the collision flags are not read on this path. Destroy is deferred and only allowed
			// in play mode, so edit-mode runs such as prefab generation need DestroyImmediate.
			foreach (MeshRenderer renderer in renderers)
			{
				if (Application.isPlaying)
				{
					Destroy(renderer.GetComponent<MeshFilter>());
					Destroy(renderer);
				}
				else
				{
					DestroyImmediate(renderer.GetComponent<MeshFilter>());
					DestroyImmediate(renderer);
				}
			}

			if (destroyOld)
			{
				if (Application.isPlaying)
				{
					Destroy(gameObject);
				}
				else
				{
					DestroyImmediate(gameObject);
				}
			}
			else
			{
				gameObject.SetActive(false);
			}

			return resultMesh.GetComponentsInChildren<MeshRenderer>();
		}

		private MeshRenderer[] GenerateWithoutPreserving(bool destroyOld)
		{
			GameObject resultMesh = null;

			if (mergeMeshes)
			{
				// With mergeMeshes off, an empty GameObject becomes the parent for any rebuilt
				// colliders.
				resultMesh = MeshCombiner.MergeMeshes(gameObject, true, mergeOnlyStaticMeshes);
			}
			else
			{
				resultMesh = new GameObject();
			}

			if (resultMesh != null && duplicateCollision)
			{
				DuplicateCollision(resultMesh);
			}

			if (mergeCollision)
			{
				if (resultMesh == null)
				{
					resultMesh = new GameObject();
				}

				CombineCollision(resultMesh);
			}

			// This is null only when MergeMeshes found nothing and mergeCollision is off; the
			// source is then left active and untouched.
			if (resultMesh == null)
			{
				return null;
			}

			if (destroyOld)
			{
				if (Application.isPlaying)
				{
					Destroy(gameObject);
				}
				else
				{
					DestroyImmediate(gameObject);
				}
			}
			else
			{
				gameObject.SetActive(false);
			}

			return resultMesh.GetComponentsInChildren<MeshRenderer>();
		}

		/// <summary>
		/// Copies each collider-bearing object under newObject as a new object with the same world
		/// position and rotation, reusing the source's localScale as its own. Only the first
		/// collider on each object is copied, because iteratedObjects skips later ones. A collider
		/// of a type other than box, sphere, capsule or mesh still yields an empty object with no
		/// collider. Only isTrigger and the shape settings are carried over, not the physic
		/// material.
		/// </summary>
		private void DuplicateCollision(GameObject newObject)
		{
			Collider[] colliders = gameObject.GetComponentsInChildren<Collider>();

			List<GameObject> iteratedObjects = new List<GameObject>();

			foreach (Collider collider in colliders)
			{
				if (iteratedObjects.Contains(collider.gameObject))
				{
					continue;
				}

				iteratedObjects.Add(collider.gameObject);

				GameObject newCollider = new GameObject();

				Collider newC = null;

				if (collider as BoxCollider != null)
				{
					var bCollider = (BoxCollider)collider;

					BoxCollider newCol = newCollider.AddComponent<BoxCollider>();

					newCol.size = bCollider.size;
					newCol.center = bCollider.center;

					newC = newCol;
				}
				else if (collider as SphereCollider != null)
				{
					var bCollider = (SphereCollider)collider;

					SphereCollider newCol = newCollider.AddComponent<SphereCollider>();

					newCol.radius = bCollider.radius;
					newCol.center = bCollider.center;

					newC = newCol;
				}
				else if (collider as CapsuleCollider != null)
				{
					var bCollider = (CapsuleCollider)collider;

					CapsuleCollider newCol = newCollider.AddComponent<CapsuleCollider>();

					newCol.radius = bCollider.radius;
					newCol.height = bCollider.height;
					newCol.center = bCollider.center;

					newC = newCol;
				}
				else if (collider as MeshCollider != null)
				{
					var bCollider = (MeshCollider)collider;

					MeshCollider newCol = newCollider.AddComponent<MeshCollider>();

					newCol.sharedMesh = bCollider.sharedMesh;
					newCol.convex = bCollider.convex;

					newC = newCol;
				}

				if (newC != null)
				{
					newC.isTrigger = collider.isTrigger;
				}

				newCollider.transform.parent = newObject.transform;
				newCollider.transform.position = collider.gameObject.transform.position;
				newCollider.transform.rotation = collider.gameObject.transform.rotation;
				newCollider.transform.localScale = collider.gameObject.transform.localScale;
			}
		}

		/// <summary>
		/// Rebuilds every collider of the source hierarchy under a new "Colliders" child of obj,
		/// placing colliders that share a rotation relative to the root on one object, and returns
		/// that "Colliders" object. Dictionary keys are Quaternions compared with Equals, so only
		/// rotations whose four components are exactly equal share an object.
		/// </summary>
		private GameObject CombineCollision(GameObject obj)
		{
			Collider[] colliders = gameObject.GetComponentsInChildren<Collider>();

			GameObject newCollisionObject = new GameObject();
			newCollisionObject.transform.parent = obj.transform;
			newCollisionObject.transform.localPosition = Vector3.zero;

			newCollisionObject.name = "Colliders";

			Dictionary<Quaternion, GameObject> rotations = new Dictionary<Quaternion, GameObject>();

			foreach (Collider collider in colliders)
			{
				// Rotation relative to the root. For example, a child at (0,90,0) under a root at
				// (0,30,0) gives (0,60,0).
				Quaternion rotation = Quaternion.Inverse(gameObject.transform.rotation) * collider.gameObject.transform.rotation;

				GameObject rotObj = null;

				if (rotations.ContainsKey(rotation))
				{
					rotObj = rotations[rotation];
				}
				else
				{
					// A new rotation object sits at the world origin with the relative rotation as
					// its world rotation; the centers set below are in this object's local frame.
					rotObj = new GameObject();
					rotObj.transform.parent = newCollisionObject.transform;
					rotObj.transform.position = Vector3.zero;
					rotObj.transform.rotation = rotation;
					rotations.Add(rotation, rotObj);
				}

				Collider newCollider;

				if (collider as SphereCollider != null)
				{
					newCollider = rotObj.AddComponent<SphereCollider>();
				}
				else if (collider as CapsuleCollider != null)
				{
					newCollider = rotObj.AddComponent<CapsuleCollider>();
				}
				else if (collider as MeshCollider != null)
				{
					// A mesh collider has no center, so its offset from the root goes on an object
					// of its own under the rotation's object.
					GameObject meshObj = new GameObject();
					meshObj.transform.parent = rotObj.transform;
					meshObj.transform.localPosition = collider.transform.position - gameObject.transform.position;
					meshObj.transform.localRotation = Quaternion.identity;
					newCollider = meshObj.AddComponent<MeshCollider>();
				}
				else
				{
					// Box colliders and any type not tested above get a BoxCollider, but only a
					// BoxCollider source has its settings copied, so other types keep the
					// defaults.
					newCollider = rotObj.AddComponent<BoxCollider>();
				}

				if (collider as BoxCollider != null)
				{
					var bCollider = (BoxCollider)collider;
					var nCollider = (BoxCollider)newCollider;

					nCollider.size = bCollider.size;
					// The center is the source's center plus its world position, minus the root's
					// world position. Example: center (0,1,0), source at (5,0,0) and root at
					// (2,0,0) give (3,1,0).
					nCollider.center = (bCollider.center + bCollider.transform.position) - gameObject.transform.position;
					nCollider.isTrigger = bCollider.isTrigger;
					nCollider.sharedMaterial = bCollider.sharedMaterial;
				}

				if (collider as SphereCollider != null)
				{
					var bCollider = (SphereCollider)collider;
					var nCollider = (SphereCollider)newCollider;

					nCollider.radius = bCollider.radius;
					nCollider.center = (bCollider.center + bCollider.transform.position) - gameObject.transform.position;
					nCollider.isTrigger = bCollider.isTrigger;
					nCollider.sharedMaterial = bCollider.sharedMaterial;
				}

				if (collider as CapsuleCollider != null)
				{
					var bCollider = (CapsuleCollider)collider;
					var nCollider = (CapsuleCollider)newCollider;

					nCollider.height = bCollider.height;
					nCollider.radius = bCollider.radius;
					nCollider.center = (bCollider.center + bCollider.transform.position) - gameObject.transform.position;
					nCollider.isTrigger = bCollider.isTrigger;
					nCollider.sharedMaterial = bCollider.sharedMaterial;
				}

				if (collider as MeshCollider != null)
				{
					var bCollider = (MeshCollider)collider;
					var nCollider = (MeshCollider)newCollider;

					nCollider.sharedMesh = bCollider.sharedMesh;
					nCollider.convex = bCollider.convex;
					nCollider.isTrigger = bCollider.isTrigger;
					nCollider.sharedMaterial = bCollider.sharedMaterial;
				}
			}

			return newCollisionObject;
		}

		/// <summary>
		/// Adds a component of original's runtime type to destination and copies every field
		/// returned by GetFields(), which without binding flags lists only public fields;
		/// properties are not copied.
		/// </summary>
		T CopyComponent<T>(T original, GameObject destination) where T : Component
		{
			System.Type type = original.GetType();
			Component copy = destination.AddComponent(type);
			System.Reflection.FieldInfo[] fields = type.GetFields();
			foreach (System.Reflection.FieldInfo field in fields)
			{
				field.SetValue(copy, field.GetValue(original));
			}
			return copy as T;
		}
	}
}
