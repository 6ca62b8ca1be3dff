/*
 * Data for facial morphs: the morph names a body type exposes, and per-morph value ranges kept in
 * an asset tied to a body type.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Avatar
{
	[System.Serializable]
	public class FacialMorphList
	{
		[System.Serializable]
		public class FacialMorph
		{
			public string name;
			public bool hasHighLow;
		}
		public List<FacialMorph> facialMorphs;
	}

	[System.Serializable]
	public class FacialMorphRange
	{
		public FacialMorphRange(string name)
		{
			this.name = name;
		}
		
		public string name;
		public float minValue;
		/// <summary>
		/// With the defaults of min 0 and max 1, the lerp in the morph component leaves the stored
		/// value unchanged.
		/// </summary>
		public float maxValue = 1f;
	}
	
	[CreateAssetMenu(menuName = "Garrato/Avatar/Facial Morph List")]
	public class FacialMorphListAsset : ScriptableObject
	{
		public FacialMorphList facialMorphList;
	}
	
	[CreateAssetMenu(menuName = "Garrato/Avatar/Facial Morph Ranges")]
	public class FacialMorphRangesAsset : ScriptableObject
	{
		[SerializeField]
		public BodyType bodyType;
		
		[SerializeField, HideInInspector]
		public List<FacialMorphRange> facialMorphRanges;

		/// <summary>
		/// A linear search returns the first range with this name, or null. On null, the morph's
		/// stored value is used without mapping.
		/// </summary>
		public FacialMorphRange GetFacialMorphRange(string name)
		{
			foreach (var range in facialMorphRanges)
			{
				if (range.name == name)
				{
					return range;
				}
			}

			return null;
		}
		
		/// <summary>
		/// Replaces an entry with the same name in place, otherwise appends, so names added only
		/// through this method stay unique.
		/// </summary>
		public void SetFacialMorphRange(FacialMorphRange range)
		{
			for (int i = 0; i < facialMorphRanges.Count; i++)
			{
				if (facialMorphRanges[i].name == range.name)
				{
					facialMorphRanges[i] = range;
					return;
				}
			}
			
			facialMorphRanges.Add(range);
		}
	}
}
