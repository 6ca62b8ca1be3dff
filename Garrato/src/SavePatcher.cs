/*
 * Hook for upgrading a loaded GarratoState from one save version to another. Only version 1 is
 * handled, and it only logs that nothing changes.
 */
using Garrato;
using UnityEngine;

public class SavePatcher
{
    public static void ApplyPatch( GarratoState state ,int saveVersion, int newVersion)
    {
        Debug.Log( $"SavePatcher :: Updating SaveVersion from {saveVersion} to {newVersion}" );

        if (saveVersion == 1)
        {
            Debug.Log( $"SavePatcher :: No Change Necessary from {saveVersion}" );
        }
    }
}
