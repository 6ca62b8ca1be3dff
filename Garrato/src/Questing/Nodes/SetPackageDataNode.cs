/*
 * This flow node replaces the instance data of an AI package instance received on its input, such
 * as the one output by AddPackageNode. Value ports are created only for fields whose names appear
 * in enabledDataIds, taken from the field list of packageAsset's data type when ports are
 * registered. At run time a new data object is filled from those ports and assigned to the
 * incoming instance. Fields without a port get the new object's defaults, not the instance's
 * previous values.
 */
using Garrato.AI;
using Garrato.Nodes;
using Garrato.Reflection;
using FlowCanvas;
using FlowCanvas.Nodes;
using ParadoxNotion.Design;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Garrato.Questing.Nodes
{
    [Name("Set Package Data")]
    [Category("Quest")]
    [ContextDefinedOutputs(typeof(Flow))]
    [ContextDefinedInputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class SetPackageDataNode : RaltadexFlowNode
    {
        /// <summary>
        /// These are the field names chosen to be settable; a name that matches no field of the
        /// data type adds no port.
        /// </summary>
        public List<string> enabledDataIds = new List<string>();

        ValueInput<AIPackageAsset> packageInput;
        /// <summary>
        /// This serialized asset decides the data type and field list; the connected instance only
        /// supplies the target at run time.
        /// </summary>
        public AIPackageAsset packageAsset;
        FlowOutput output;
        /// <summary>
        /// instanceDataPorts stays null when packageAsset is null or its data type has no fields,
        /// and in that case RuntimeSetValues returns before assigning anything.
        /// </summary>
        Dictionary<string, ValueInput> instanceDataPorts;

        protected override void RegisterPorts()
        {
            FlowInput input = AddFlowInput("In", Begin);
            output = AddFlowOutput("Out");

            packageInput = AddValueInput<AIPackageAsset>("Package Instance", "package_inst");

            if (packageAsset != null)
            {
                RegisterPackageInstancePorts();
            }
        }

        void RegisterPackageInstancePorts()
        {
            System.Type instanceType = packageAsset.PackageInstanceDataType;
            FieldInfo[] instanceFields = PackageInstanceData.GetInstanceDataFields(instanceType);

            // A missing or empty field list leaves the dictionary null rather than empty.
            if (instanceFields == null || instanceFields.Length == 0)
                return;

            instanceDataPorts = new Dictionary<string, ValueInput>();
            foreach (FieldInfo field in instanceFields)
            {
                if(enabledDataIds.Contains(field.Name))
                {
                    ValueInput newInput = AddValueInput(field.Name, "inst_" + field.Name, field.FieldType);
                    instanceDataPorts.Add(field.Name, newInput);
                }
            }
        }

        /// <summary>
        /// Needs both packageAsset and a connected package instance; if either is missing, nothing
        /// is built. Otherwise a new data object of the asset's type is made, each enabled port
        /// value is copied into the field of the same name, and the instance is given the object.
        /// </summary>
        void RuntimeSetValues()
        {
            if (packageAsset == null || packageInput.value == null)
                return;

            System.Type instanceType = packageAsset.PackageInstanceDataType;
            object instanceData = System.Activator.CreateInstance(instanceType);

            AIPackageAsset package = packageInput.value;

            if (instanceDataPorts == null)
                return;

            foreach (var entry in instanceDataPorts)
            {
                // For example, if enabledDataIds holds "target", the value on the "target" port is
                // written into the target field of the new object.
                ReflectionCache.SetFieldValue(entry.Key, instanceData, entry.Value.value);
            }

            package.InstanceData = (PackageInstanceData)instanceData;
        }

        /// <summary>
        /// The data is applied before Out fires, so downstream nodes see the new values.
        /// </summary>
        void Begin(Flow f)
        {
            RuntimeSetValues();
            output.Call(f);
        }


    }
}
