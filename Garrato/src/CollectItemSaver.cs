/*
 * Saves an ItemPickup into a CollectItemObjectSave. Save casts the result of base.Save to that
 * type and fills it from the pickup's fields.
 */
using Garrato;
using Garrato.Item;
using UnityEngine;

public class CollectItemSaver : DynamicSaveComponent
{
    public override DynamicObjectSave CreateSaveObject()
    {
        return new CollectItemObjectSave();
    }

    /// <summary>
    /// Weighs this object against SceneSaver's per-frame budget: a save counts 0.1 and any other
    /// mode counts 0.5, so a frame fits roughly five saves for each load.
    /// </summary>
    public override float GetAsyncCost(SceneSaver.StackMode mode)
    {
        if (mode == SceneSaver.StackMode.save)
        {
            return 0.1f;
        }
        
        return 0.5f;
    }

    public override ObjectSave Save( SaveReason reason )
    {
        var com = (CollectItemObjectSave) base.Save( reason );

        var pickup = GetComponent<ItemPickup>();

        com.spawnerGUID = pickup.spawnerGUID;
        com.itemData = pickup.item.itemData;
        com.enablePhysics = pickup.physicsEnabled;
        // The ?. leaves ownerState null when the pickup has no owner.
        com.ownerState = pickup.owner?.SaveState();
        com.count = pickup.count;
        if (pickup.visualOverridePrefab != null)
        {
            com.visualOverridePrefabID = BuiltLookupTable.Instance.GetGuid( pickup.visualOverridePrefab );
        }
        
        com.componentData = SaveComponents(reason);
        
        return com;
    }
}
