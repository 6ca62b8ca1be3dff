/*
 * UI icon for one marker that copies the marker's sprite and color to its Image each frame, while
 * its owner sets the scale.
 */
using UnityEngine;
using UnityEngine.UI;

public class SceneMarkerPrefab : MonoBehaviour
{

    SceneMarkerData questMarker;
    public Image image;
    RectTransform rectTransform;

    public void SetScale(float scale)
    {
        rectTransform.localScale = new Vector3(scale, scale, 1);
    }

    public void Init(SceneMarkerData marker)
    {
        // Init must run before the first Update, which reads the marker and this cast.
        rectTransform = (RectTransform)transform;
        this.questMarker = marker;
        Update();
    }

    private void Update()
    {
        image.sprite = questMarker.sprite;
        image.color = questMarker.color;
    }
}
