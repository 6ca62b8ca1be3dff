/*
 * This flow node removes the child whose custom ID matches customID from a chosen AI package stack
 * of a non-player character, then continues the flow. The ID is a fixed serialized string rather
 * than a port. The character comes from the record input that removePackageFrom registers.
 */
using Garrato.AI;
using Garrato.Nodes;
using Garrato.RecordSystem;
using FlowCanvas;
using FlowCanvas.Nodes;
using ParadoxNotion.Design;
using UnityEngine;

namespace Garrato.Questing.Nodes
{
    [Name("Remove AI Package")]
    [Category("Quest")]
    [ContextDefinedOutputs(typeof(Flow))]
    [ContextDefinedInputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class RemovePackageNode : RaltadexFlowNode
    {
        [SerializeField] public CharacterGraphRef removePackageFrom = new CharacterGraphRef();
        /// <summary>
        /// This selects which of the character's stacks the package is removed from.
        /// </summary>
        [SerializeField] public CharacterStackType addToStack;
        [SerializeField] public string customID;

        FlowOutput output;

        protected override void RegisterPorts()
        {
            FlowInput input = AddFlowInput("In", "in", Begin);
            output = AddFlowOutput("Out", "out");

            ValueInput<CharacterRecord> characterInput = removePackageFrom.RegisterRecordPort("removePackageFrom", this, "Remove Package From");

            StartPortRows();
            AddPortRow(new PortRow(input, output, true, false, true));
            AddPortRow(new PortRow(characterInput, null, false));
        }

        /// <summary>
        /// When the resolved character is not a NonPlayerCharacter, the method returns silently
        /// without logging an error.
        /// </summary>
        void RuntimeRemovePackage()
        {
            NonPlayerCharacter character = removePackageFrom.GetCharacter(this) as NonPlayerCharacter;

            if (character == null)
                return;

            PackageStack stack = character.aiController.GetStack(addToStack);

            AIPackageAsset package = stack.GetChild(customID);

            stack.RemoveChild(package);
        }

        /// <summary>
        /// The flow continues whether or not anything was removed.
        /// </summary>
        void Begin(Flow f)
        {
            RuntimeRemovePackage();
            output.Call(f);
        }
    }
}
