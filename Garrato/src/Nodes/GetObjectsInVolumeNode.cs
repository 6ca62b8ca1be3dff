/*
 * Outputs the GameObjects of all registered GuidComponents whose transform position lies inside
 * the volume record's oriented box, built from the record's position, rotation and scale. The scan
 * runs over the whole registrar on every read of the port, so its cost grows with the number of
 * registered components.
 */
using Garrato.RecordSystem;
using FlowCanvas;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Nodes
{
    [Category("Garrato")]
    [Name("Get Static Objects In Volume")]
    [Description("Returns static objects inside a volume record")]
    public class GetObjectsInVolumeNode : RaltadexFlowNode
    {
        [RecordReferenceInfo(typeof(VolumeRecord))]
        public BBParameter<RecordReference> volumeRecord = new BBParameter<RecordReference>();
        public Type typeFilter;

        protected override void RegisterPorts()
        {
            AddValueOutput<GameObject[]>("Components", "components", GetObjects);
        }

        GameObject[] GetObjects()
        {
            // The reference must resolve to a VolumeRecord; its transform is read below without a
            // null check.
            VolumeRecord record = volumeRecord.value.GetRecord<VolumeRecord>();
            List<GameObject> returnVal = new List<GameObject>();
            foreach (KeyValuePair<string, GuidComponent> kvp in GuidComponentRegistrar.RegisteredComponents)
            {
                if (VolumeVisual.PointInOABB(kvp.Value.gameObject.transform.position, record.transform.position, record.transform.rotation, record.transform.scale))
                {
                    returnVal.Add(kvp.Value.gameObject);
                }
            }

            return returnVal.ToArray();
        }
    }
}
