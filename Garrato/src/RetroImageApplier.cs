/*
 * Swaps the texture on a RawImage to match the current retro effect setting, registering in Start
 * and unregistering in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
namespace Garrato
{
	public class RetroImageApplier : MonoBehaviour
	{

		public Texture2D noneImage;
		public Texture2D lowImage;
		public Texture2D mediumImage;
		public Texture2D highImage;

		public RawImage Image;

		private void Start()
		{
			GarratoSettings.AddToSettingsChange(OnChange, true);
		}

		private void OnDestroy()
		{
			GarratoSettings.RemoveFromSettingsChange(OnChange);
		}

		private void OnChange()
		{

			// Each PixelizeEffect case selects its own texture field, and any value not listed
			// falls back to highImage.
			var currentEffect = GarratoSettings.currentGameSettings.retroEffect;

			var texture = currentEffect switch
			{
				GameSettings.PixelizeEffect.None => noneImage,
				GameSettings.PixelizeEffect.Low => lowImage,
				GameSettings.PixelizeEffect.High => mediumImage,
				_ => highImage

			};

			Image.texture = texture;
		}

	}
}
