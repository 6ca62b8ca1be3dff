/*
 * Describes one on-screen marker: the serialized fields set its look and how near the camera it
 * appears, while the NonSerialized fields hold what it points at during play. CreateMarkerInstance
 * clones the asset so that each placed marker has its own target, id and quest. A SetTarget
 * overload picks the target and GetWorldPosition resolves it. IsVisible and GetScale then use that
 * position to drive the camera-facing display.
 */
using System;
using Garrato.RecordSystem;
using Garrato.Questing;
using Garrato;
using UnityEngine;

[CreateAssetMenu(menuName ="Garrato/Scene Marker")]
public class SceneMarkerData : ScriptableObject
{
    public Color color = Color.white;
    public Sprite sprite;
    public bool preserveAspect;
    /// <summary>
    /// Distance in world units beyond which IsVisible hides the marker, and also the span over
    /// which GetScale interpolates.
    /// </summary>
    public int appearanceRadius = 15;
    public float maxScale = 1;
    public float minScale = 0.5f;
    public float npcAboveHead;
    public GameObject customMarkerIcon;
    [NonSerialized]
    public bool hidden;
    
    [NonSerialized]
    public string mapID;
    [NonSerialized]
    public Vector3 position;
    [NonSerialized]
    public Transform transform;
    [NonSerialized]
    public InstanceRecord record;
    [NonSerialized]
    public Func<WorldPosition> positionFunction;
    [NonSerialized]
    public Func<bool> enabledFunction;
    [NonSerialized]
    public Vector3 offset;
    
    [NonSerialized]
    public string id; //unique id
    [NonSerialized]
    public QuestData owningQuest;


    //Creates a unique instance which allows for multiple of the same object
    public SceneMarkerData CreateMarkerInstance(QuestData owningQuest = null)
    {
        // The clone gets a fresh Guid so that several copies of one asset count as separate
        // markers.
        SceneMarkerData data = Instantiate(this);
        data.id = Guid.NewGuid().ToString();
        data.owningQuest = owningQuest;
        return data;
    }

    public void SetTarget(Vector3 position, string mapID)
    {
        this.mapID = mapID;
        this.position = position;
    }

    public void SetTarget(Vector3 position)
    {
        // Uses currentMap, while the Transform overload below falls back to loadedMap when no map
        // is given.
        SetTarget(position, WorldManager.instance.currentMap.id);
    }

    public void SetTarget(Transform transform, string mapID, Vector3 offset)
    {
        if (mapID == null) { mapID = WorldManager.instance.loadedMap.id; }
        this.mapID = mapID;
        this.transform = transform;
        this.offset = offset;
    }

    public void SetTarget(Transform transform, string mapID = null)
    {
        SetTarget(transform, mapID, new Vector3(0, 0, 0));
    }

    public void SetTarget(InstanceRecord record, Vector3 offset)
    {
        // No map is stored here; IsVisible reads the map from the record's transform instead.
        this.record = record;
        this.offset = offset;
    }

    public void SetTarget(CharacterBase character, Vector3 offset)
    {
        SetTarget(character.GetEyeOrHeadBone(), WorldManager.instance.currentMap.id, offset);
    }

    public void SetTarget(Func<WorldPosition> positionFunction, Vector3 offset)
    {
        this.positionFunction = positionFunction;
        this.offset = offset;
    }

    public bool IsVisible(Camera camera)
    {
        if (hidden) { return false; }
        if(owningQuest != null && WorldSingleton<QuestManager>.Instance.ActiveQuest != owningQuest) { return false; }

        Vector3 worldPos = GetWorldPosition();

        //Check range
        if (Vector3.Distance(camera.transform.position, worldPos) > appearanceRadius) { return false; }

        //Check if behind us
        Vector3 dirToObject = worldPos - camera.transform.position;
        // A dot product of zero or less means the marker lies 90 degrees or more off the view
        // direction, beside or behind the camera.
        if (Vector3.Dot(camera.transform.forward, dirToObject) <= 0) { return false; }

        //Check enabled function
        if (enabledFunction != null && enabledFunction() == false) { return false; }


        if (positionFunction != null)
        {
            // The map check follows the same precedence as GetWorldPosition; a function returning
            // no map yields a null id for the comparison.
            return WorldManager.instance.currentMap.id == positionFunction().map?.id;
        }
        else if (record != null)
        {
            return WorldManager.instance.currentMap.id == record.transform.mapID;
        }
        else { return WorldManager.instance.currentMap.id == mapID; }

    }

    public float GetScale(Camera camera)
    {
        // Scale is linear in distance. With radius 15, scales 1 and 0.5 and distance 6, normalized
        // is 0.6 and the scale is 0.8; distance 0 gives maxScale and the full radius gives
        // minScale.
        float normalized = (appearanceRadius - Vector3.Distance(camera.transform.position, GetWorldPosition())) / appearanceRadius;
        return ((maxScale - minScale) * normalized) + minScale;
    }

    /// <summary>
    /// Precedence is function, then record, then transform, then fixed position. SetTarget does not
    /// clear the other target fields, so an earlier function or record still wins over a later
    /// transform. Offset is not added to the fixed position.
    /// </summary>
    public Vector3 GetWorldPosition()
    {
        if (positionFunction != null)
        {
            return positionFunction().position + offset;
        }
        else if (record != null)
        {
            return record.GetPosition() + offset;
        }
        else if (transform != null) { return transform.position + offset; }
        else { return position; }
    }

}
