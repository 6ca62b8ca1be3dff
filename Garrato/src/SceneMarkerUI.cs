/*
 * Mirrors the quest manager's marker list as UI icons. Markers that already exist are added on
 * Awake, and later ones arrive through the add and remove events. Each frame, an icon is shown
 * only if its marker has a sprite and passes IsVisible; shown icons are then scaled and moved to
 * the marker's position projected onto the canvas.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Garrato.Questing;
using Garrato;

public class SceneMarkerUI : MonoBehaviour
{
    public Canvas canvas;

    Dictionary<SceneMarkerData, SceneMarkerPrefab> addedMarkers = new Dictionary<SceneMarkerData, SceneMarkerPrefab>();

    public GameObject markerPrefab;

    public Transform markerContainer;

    private void Awake()
    {
        addedMarkers = new Dictionary<SceneMarkerData, SceneMarkerPrefab>();
        // Picks up markers registered before this UI existed; the events subscribed below cover
        // later ones.
        foreach (SceneMarkerData marker in WorldSingleton<QuestManager>.Instance.markers)
        {
            AddMarker(marker);
        }

        WorldSingleton<QuestManager>.Instance.onAddMarkers += AddMarkerEvent;
        WorldSingleton<QuestManager>.Instance.onRemoveMarkers += RemoveMarker;
    }

    private void OnDestroy()
    {
        // Unsubscribing is skipped when the manager reports quitting or reloading.
        if (WorldSingleton<QuestManager>.IsQuittingOrReloading) { return; }

        WorldSingleton<QuestManager>.Instance.onAddMarkers -= AddMarkerEvent;
        WorldSingleton<QuestManager>.Instance.onRemoveMarkers -= RemoveMarker;
    }

    private void Update()
    {
        //Update all the positions
        Camera camera = CameraManager.CurrentCamera;
        foreach (KeyValuePair<SceneMarkerData, SceneMarkerPrefab> marker in addedMarkers)
        {
            // A marker without a sprite stays hidden even when IsVisible would pass.
            marker.Value.gameObject.SetActive(marker.Key.sprite != null && marker.Key.IsVisible(camera));
            // Scale and position are computed only for icons that are shown.
            if (marker.Value.gameObject.activeInHierarchy)
            {
                marker.Value.SetScale(marker.Key.GetScale(camera));
                marker.Value.gameObject.transform.position = WorldToUISpace(camera, canvas, marker.Key.GetWorldPosition());
            }
        }
    }

    private void AddMarkerEvent(SceneMarkerData marker)
    {
        AddMarker(marker);
    }

    
    public SceneMarkerPrefab AddMarker(SceneMarkerData marker, GameObject customPrefab)
    {
        // A marker already shown keeps its existing icon, and the custom prefab is ignored in that
        // case.
        if (addedMarkers.ContainsKey(marker))
        {
            return addedMarkers[marker];
        }

        SceneMarkerPrefab markerPrefab = Instantiate(customPrefab, markerContainer).GetComponent<SceneMarkerPrefab>();
        markerPrefab.Init(marker);
        // Icons start hidden; the next Update decides whether they are visible.
        markerPrefab.gameObject.SetActive(false);
        addedMarkers.Add(marker, markerPrefab);

        return markerPrefab;
    }

    public SceneMarkerPrefab AddMarker(SceneMarkerData marker)
    {
        if (addedMarkers.ContainsKey(marker))
        {
            return addedMarkers[marker];
        }

        // The marker's own icon prefab takes priority over the default one.
        SceneMarkerPrefab markerPrefab = Instantiate(marker.customMarkerIcon != null ? marker.customMarkerIcon : this.markerPrefab, markerContainer).GetComponent<SceneMarkerPrefab>();
        markerPrefab.Init(marker);
        markerPrefab.gameObject.SetActive(false);

        // Changes only the first Image found under the icon.
        if (marker.preserveAspect) { markerPrefab.gameObject.GetComponentInChildren<Image>().preserveAspect = true; }
        
        addedMarkers.Add(marker, markerPrefab);

        return markerPrefab;
    }

    public void RemoveMarker(SceneMarkerData marker)
    {
        if (!addedMarkers.ContainsKey(marker)) { return; }

        Destroy(addedMarkers[marker].gameObject);
        addedMarkers.Remove(marker);
    }

    /// <summary>
    /// Projects the world point to screen pixels, then into the canvas rectangle using the canvas
    /// camera, and returns that point in world space for the icon's transform.
    /// </summary>
    Vector3 WorldToUISpace(Camera camera, Canvas parentCanvas, Vector3 worldPos)
    {
        //Convert the world for screen point so that it can be used with ScreenPointToLocalPointInRectangle function
        Vector3 screenPos = camera.WorldToScreenPoint(worldPos);


        Vector2 movePos;

        //Convert the screenpoint to ui rectangle local point
        RectTransformUtility.ScreenPointToLocalPointInRectangle(parentCanvas.transform as RectTransform, screenPos, parentCanvas.worldCamera, out movePos);
        //Convert the local point to world point
        return parentCanvas.transform.TransformPoint(movePos);
    }

}
