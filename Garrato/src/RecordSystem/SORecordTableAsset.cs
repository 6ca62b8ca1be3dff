/*
 * Gives the generic record table a concrete SORecord type that Unity can serialize and create from
 * the asset menu.
 */
using Drawing;
using RG.ImGui;
using UnityEngine;

namespace Garrato.RecordSystem
{
    [System.Serializable]
    [CreateAssetMenu(menuName = "Garrato/Record/SORecordTable")]
    public class SORecordTableAsset : RecordTableAsset<SORecord>
    {
    }
}
