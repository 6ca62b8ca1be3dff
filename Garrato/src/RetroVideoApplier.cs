/*
 * Recreates the RenderTexture that a VideoPlayer draws into and a RawImage shows whenever settings
 * change, sizing it to the resolution picked for the retro effect.
 */
using Unity.Burst.Intrinsics;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using UnityEngine.Video;
namespace Garrato
{
public class RetroVideoApplier : MonoBehaviour
{
    public Vector2Int noneResolution;
	public Vector2Int lowResolution;
    public Vector2Int mediumResolution;
    public Vector2Int highResolution;
    public RenderTexture editorRenderTexture;
    public RawImage rawImage;
    public VideoPlayer videoPlayer;
    // Start is called before the first frame update
    void Start()
    {
        GarratoSettings.AddToSettingsChange(OnChange, true);
    }

    private void OnDestroy()
    {
        GarratoSettings.RemoveFromSettingsChange(OnChange);
    }

    private void OnChange()
    {
        var currentEffect = GarratoSettings.currentGameSettings.retroEffect;

        var resolution = currentEffect switch
        {
            GameSettings.PixelizeEffect.None => noneResolution,
			GameSettings.PixelizeEffect.Low => lowResolution,
			GameSettings.PixelizeEffect.High => mediumResolution,
            _ => highResolution,
			
		};
        // The editor render texture is kept; any texture this code created earlier is destroyed
        // before it is replaced.
        if(rawImage.texture != editorRenderTexture)
        {
            Destroy(rawImage.texture);
        }
        var render = new RenderTexture(resolution.x, resolution.y, 1, RenderTextureFormat.ARGB32);
        // Point filtering keeps the low-resolution pixels blocky; with no effect, bilinear smooths
        // them.
        render.filterMode = currentEffect == GameSettings.PixelizeEffect.None ? FilterMode.Bilinear : FilterMode.Point;
        rawImage.texture = render;
        videoPlayer.targetTexture = render;
	}
}
}
