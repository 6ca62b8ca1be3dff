/*
 * Wraps an AppliedColor in an asset and defines the colour plus the flags that ColorApplier checks
 * before tinting meshes or particles.
 */
using UnityEngine;

namespace Garrato
{
	public class ColorAsset : ScriptableObject
	{
		public AppliedColor color;
	}

	[System.Serializable]
	public class AppliedColor
	{
		public Color color = Color.white;

		public bool applyToParticles = true;
		public bool applyToMeshRenderers = true;

		/// <summary>
		/// One flag switches both targets on or off together.
		/// </summary>
		public AppliedColor(Color color, bool applyColor)
		{
			this.color = color;
			applyToParticles = applyColor;
			applyToMeshRenderers = applyColor;
		}

		/// <summary>
		/// Copies only the colour; the target flags come from applyColor.
		/// </summary>
		public AppliedColor(AppliedColor color, bool applyColor)
		{
			this.color = color.color;
			applyToParticles = applyColor;
			applyToMeshRenderers = applyColor;
		}
	}
}
