/*
 * Holds what is needed to rebuild a dropped item pickup. SpawnerConstruct makes a fresh item
 * instance from itemData and spawns a pickup with it. It then restores the pickup's count, owner
 * state and transform.
 */
using Garrato;
using Garrato.Item;
using UnityEngine;

[System.Serializable]
public class CollectItemObjectSave : DynamicObjectSave
{
    public ItemData itemData;
    public OwnedObject.ObjectOwnerState ownerState;
    public string visualOverridePrefabID;
    public bool enablePhysics = true;
    public string spawnerGUID;
    public int count;
    
    public override GameObject SpawnerConstruct(SceneSaver container)
    {
        var loadedItem = ItemData.CreateItemInstance( itemData );
        GameObject prefab = null;
        // The prefab lookup runs only for a non-null ID; otherwise null is passed on as the
        // prefab.
        if (visualOverridePrefabID != null)
        {
            prefab = (GameObject) BuiltLookupTable.Instance.GetValue( visualOverridePrefabID );
        }
        var pickup = BaseItem.SpawnPickupItem( loadedItem, null, enablePhysics, prefab, spawnerGUID );
        pickup.count = count;
        pickup.owner = new OwnedObject();
        pickup.owner.LoadState( ownerState );

        LoadTransform( container,pickup.gameObject );
        return pickup.gameObject;
    }
}
