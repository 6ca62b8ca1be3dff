/*
 * When entered, this flow node builds a new AI package instance from a stored package asset and
 * adds it to a chosen stack of a non-player character, then continues the flow. The asset is found
 * by GUID through BuiltLookupTable and cached. If it resolves when ports are registered, the node
 * adds one value input per instance-data field of the asset's data type. At run time those inputs
 * are copied by reflection into a fresh data object, which is handed to the stack together with
 * the new instance. The created instance is kept and exposed on a value output, so that output
 * reads null until the node has run once.
 */
using Garrato.AI;
using Garrato.Nodes;
using Garrato.RecordSystem;
using Garrato.Reflection;
using FlowCanvas;
using FlowCanvas.Nodes;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Garrato.Questing.Nodes
{
    [Name("Add AI Package")]
    [Category("Quest")]
    [ContextDefinedOutputs(typeof(Flow))]
    [ContextDefinedInputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class AddPackageNode : RaltadexFlowNode
    {
        /// <summary>
        /// This is the character that receives the package; it registers its own record input port
        /// and later resolves the character from it.
        /// </summary>
        public CharacterGraphRef addPackageTo = new CharacterGraphRef();
        [SerializeField] public CharacterStackType addToStack;
        /// <summary>
        /// When true and a non-blank Package ID is given, any child on the stack with that ID is
        /// removed before the new one is added, so repeated runs keep one copy per ID.
        /// </summary>
        [SerializeField] public bool overrideDuplicates = true;

        ValueInput<string> customID;
        /// <summary>
        /// This is the key into BuiltLookupTable; null or empty means no package is configured, and
        /// Package then returns null.
        /// </summary>
        [SerializeField][HideInInspector] public string packageGUID;
        /// <summary>
        /// Package resolves the asset lazily and caches it; once _package is set it is not looked
        /// up again by this getter.
        /// </summary>
        AIPackageAsset Package
        {
            get
            {
                if (packageGUID == null || packageGUID == "")
                    return null;

                if (_package == null)
                    _package = TryDeserializePackage();

                return _package;
            }
        }
        AIPackageAsset _package;
        AIPackageAsset createdPackage;
        FlowOutput output;

        /// <summary>
        /// This maps each instance-data field name to its input port. It is filled only when the
        /// package resolves during RegisterPorts, and GetPackageInstanceData reads it.
        /// </summary>
        Dictionary<string, ValueInput> instanceDataPorts;

        /// <summary>
        /// This method performs the lookup and also writes _package, so calling it refreshes the
        /// cache that Package uses; a failed lookup logs an error and leaves the cache null.
        /// </summary>
        AIPackageAsset TryDeserializePackage()
        {
            if (packageGUID == null)
                return null;

            _package = BuiltLookupTable.Instance.GetValue(packageGUID) as AIPackageAsset;

            if (_package == null)
            {
                Debug.LogError("Missing Package Reference");
            }

            return _package;
        }

        protected override void RegisterPorts()
        {
            // Resolving the package first makes Package non-null below when the GUID is valid, so
            // the data ports exist before the rows are laid out.
            TryDeserializePackage();

            FlowInput input = AddFlowInput("In", Begin);
            output = AddFlowOutput("Out");

            ValueOutput<AIPackageAsset> packageInstanceOutput = AddValueOutput<AIPackageAsset>("Package Instance", "package_inst",
                delegate () { return createdPackage; });

            ValueInput<CharacterRecord> recordInput = null;
            // If registering the record port throws, the error is logged and recordInput stays
            // null, so its row below is still added with a null input.
            try
            {
                recordInput = addPackageTo.RegisterRecordPort("addPackageTo", this, "Add Package To");
            }
            catch
            {
                Debug.LogError("Could not add package input");
            }

            customID = AddValueInput<string>("Package ID", "packageID");



            if (Package != null)
            {
                RegisterPackageInstancePorts();
            }

            StartPortRows();
            AddPortRow(new PortRow(input, output, true, false, true));
            AddPortRow(new PortRow(customID, packageInstanceOutput, false));
            AddPortRow(new PortRow(recordInput, null, false));

            // instanceDataPorts is null when no package resolved; otherwise each field port gets
            // its own row.
            if (instanceDataPorts != null)
            {
                foreach (var entry in instanceDataPorts)
                {
                    AddPortRow(new PortRow(entry.Value, null, false));
                }
            }
        }

        void RegisterPackageInstancePorts()
        {
            System.Type instanceType = Package.PackageInstanceDataType;
            FieldInfo[] instanceFields = PackageInstanceData.GetInstanceDataFields(instanceType);

            instanceDataPorts = new Dictionary<string, ValueInput>();
            if (instanceFields == null)
                return;

            foreach (FieldInfo field in instanceFields)
            {
                ValueInput newInput = AddValueInput(field.Name, "inst_" + field.Name, field.FieldType);
                instanceDataPorts.Add(field.Name, newInput);
            }
        }

        /// <summary>
        /// Nothing is added unless a package resolves and the target character is a
        /// NonPlayerCharacter; in those cases createdPackage keeps its earlier value.
        /// </summary>
        void RuntimeAddPackage()
        {
            if (Package == null)
                return;

            NonPlayerCharacter character = addPackageTo.GetCharacter(this) as NonPlayerCharacter;

            if (character == null)
            {
                Debug.LogError("AddPackageNode :: Trying to add package to record with NPC that does not exist");
                return;
            }

            PackageStack stack = character.aiController.GetStack(addToStack);

            // A blank or whitespace-only ID skips duplicate removal, so such packages always stack
            // up alongside earlier ones.
            if(overrideDuplicates && !string.IsNullOrWhiteSpace(customID.value))
            {
                AIPackageAsset duplicate = stack.GetChild(customID.value);
                if (duplicate != null)
                    stack.RemoveChild(duplicate);
            }

            // The instance is stored before it is added, so the "Package Instance" output already
            // returns it to nodes downstream of Out.
            createdPackage = Package.CreatePackageInstance();
            createdPackage.SetCustomID(customID.value);
            stack.AddChild(createdPackage, GetPackageInstanceData());
        }

        /// <summary>
        /// The data object is created with Activator from the asset's declared type, so that type
        /// needs a parameterless constructor. Each port value is written to the field of the same
        /// name; for example, a port for field "radius" holding 5 sets radius to 5 on the new
        /// object.
        /// </summary>
        PackageInstanceData GetPackageInstanceData()
        {
            object instanceData = System.Activator.CreateInstance(Package.PackageInstanceDataType);

            if (instanceDataPorts == null)
                return instanceData as PackageInstanceData;

            foreach (var entry in instanceDataPorts)
            {
                ReflectionCache.SetFieldValue(entry.Key, instanceData, entry.Value.value);
            }

            return instanceData as PackageInstanceData;
        }


        /// <summary>
        /// The package is added synchronously before the flow continues, so nodes after Out see it
        /// on the stack.
        /// </summary>
        void Begin(Flow f)
        {
            RuntimeAddPackage();
            output.Call(f);
        }
    }
}
