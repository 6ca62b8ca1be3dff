using System;

namespace Garrato
{
    /// <summary>
    /// The root object of a save file, written and read by GlobalSaveManager through the Odin
    /// serializer; SavePatcher upgrades it when it comes from an older save version.
    /// </summary>
    [Serializable]
    public class GarratoState
    {
        public WorldState worldSave;
    }
}
