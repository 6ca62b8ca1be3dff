using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// Character Death Message
    /// </summary>
    [MessageUsage(typeof(CharacterBase), typeof(DamageContext))]
    public class CharacterDeathMessage : CharacterMessage { }
    /// <summary>
    /// Character Kill Message
    /// </summary>
    [MessageUsage(typeof(CharacterBase), typeof(DamageContext))]
    public class CharacterKillMessage : CharacterMessage { }
    /// <summary>
    /// Character Spawn Message
    /// </summary>
    [MessageUsage(typeof(CharacterBase))]
    public class CharacterSpawnMessage : CharacterMessage { }
    /// <summary>
    /// Character Despawn Message
    /// </summary>
    [MessageUsage(typeof(CharacterBase))]
    public class CharacterDespawnMessage : CharacterMessage { }
    /// <summary>
    /// Item Pickup Message
    /// </summary>
    [MessageUsage(typeof(CharacterBase), typeof(ItemPickup))]
    public class ItemPickupMessage : CharacterMessage { }
}
