/*
 * Serializable collider descriptions for avatar bones, kept either inline or in a ScriptableObject
 * asset that several rigs can reference. Each entry holds capsule or box sizes, an offset and
 * flags for one bone.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Avatar
{
	[CreateAssetMenu(menuName = "Garrato/Avatar/ColliderList")]
	public class AvatarColliderListAsset : ScriptableObject
	{
		public AvatarColliderList list;
	}

	[System.Serializable]
	public class AvatarColliderList
	{
		public float scale = 1f;
		public List<AvatarBoneCollider> colliders = new List<AvatarBoneCollider>();
	}

	[System.Serializable]
	public class AvatarBoneCollider
	{
		public string boneName;
		public CharacterBodyPartType type;
		public bool mirror;

		public bool collision;

		public float radius;
		public float height;
		public int direction;
		
		public Vector3 size;

		public Vector3 offset;

		public bool capsule = true;

		/// <summary>
		/// Builds a new instance field by field. Every field is a value type or a string, so
		/// editing the copy leaves the original unchanged.
		/// </summary>
		public AvatarBoneCollider copy()
		{
			var ret = new AvatarBoneCollider()
			{
				boneName = boneName, type = type, mirror = mirror, radius = radius, height = height, offset = offset,
				capsule = capsule, direction = direction, size = size, collision = collision
			};
			return ret;
		}
	}
}
