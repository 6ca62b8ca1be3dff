/*
 * Rig definition asset holding the source model, the rest pose, and lists of colliders, body
 * slots, sliders, bones and colors. Each list comes either from a shared asset or from data stored
 * inline. The asset is preferred whenever one is assigned.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Avatar
{
	[CreateAssetMenu(menuName = "Garrato/Avatar/RigBase")]
	public class RigBase : ScriptableObject
	{
		public GameObject rigFBX;
		public AvatarPose restPose;

		[SerializeField]
		protected AvatarColliderListAsset colliderListAsset;
		[SerializeField]
		protected AvatarColliderList colliderList;

		[SerializeField]
		protected BodySlotListAsset bodySlotListAsset;
		[SerializeField]
		protected BodySlotList bodySlotList;

		[SerializeField]
		protected BodySliderListAsset bodySliderListAsset;
		[SerializeField]
		protected BodySliderList bodySliderList;

		[SerializeField]
		protected BoneListAsset boneListAsset;
		[SerializeField]
		protected BoneList boneList;

		[SerializeField]
		protected List<string> colorList;

		public List<string> ColorList => colorList;

		/// <summary>
		/// An assigned asset wins over the inline field even if the asset's list is empty.
		/// </summary>
		public AvatarColliderList ColliderList => colliderListAsset ? colliderListAsset.list : colliderList;
		public BodySlotList BodySlots => bodySlotListAsset ? bodySlotListAsset.list : bodySlotList;
		public BodySliderList BodySliders => bodySliderListAsset ? bodySliderListAsset.list : bodySliderList;
		public BoneList BoneList => boneListAsset ? boneListAsset.list : boneList;

		public bool enableIK;

		public void SetColliderList(AvatarColliderList list)
		{
			// Writes through to the shared asset when one is present, so every rig referencing
			// that asset sees the new list.
			if (colliderListAsset != null)
			{
				colliderListAsset.list = list;
			}
			else
			{
				colliderList = list;
			}
		}

		/// <summary>
		/// Keyed by slot id; when an id repeats, the last slot wins.
		/// </summary>
		public Dictionary<string, BodySlot> GetBodySlotsDict()
		{
			Dictionary<string, BodySlot> dict = new Dictionary<string, BodySlot>();
			foreach (var slot in BodySlots.slots)
			{
				dict[slot.id] = slot;
			}
			return dict;
		}

		/// <summary>
		/// Returns the bone name of the first entry whose id matches, or null if none does.
		/// </summary>
		public string GetBoneName(string id)
		{
			foreach (var bone in BoneList.bones)
			{
				if (bone.id == id)
				{
					return bone.bone;
				}
			}

			return null;
		}
	}
}
