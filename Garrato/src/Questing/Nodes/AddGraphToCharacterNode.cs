/*
 * Flow-graph nodes that attach a graph asset to a character's graphLazyRunner under a tag, and
 * detach graph assets from it by tag. Both resolve the character through a CharacterGraphRef whose
 * "character" port is registered together with the node's own inputs. When the character cannot be
 * resolved, both report an error and leave the runner untouched.
 */
using ParadoxNotion.Design;
using NodeCanvas.Framework;
using FlowCanvas;
using FlowCanvas.Nodes;
using UnityEngine;
using Garrato;
using Garrato.RecordSystem;
using Garrato.Nodes;
using RaltadexFlowNode = Garrato.Nodes.RaltadexFlowNode;

namespace Garrato.Questing.Nodes
{
    [Name("Add Graph To Character", 0)]
    [Category("Quest")]
    [ExecutionPriority(1)]
    public class AddGraphToCharacterNode : SimpleRaltadexFlowNode
    {
        /// <summary>
        /// Resolved when the node executes, not when it is registered; RegisterAdditionalPorts adds
        /// its "character" port so the graph can wire a character in.
        /// </summary>
        public CharacterGraphRef character = new CharacterGraphRef();

        ValueInput<CharacterGraphContainer> graphInput;
        ValueInput<string> tagInput;

        protected override void RegisterAdditionalPorts()
        {
            character.RegisterRecordPort("character", this, "Character");

            graphInput = AddValueInput<CharacterGraphContainer>("Graph");
            // The tag is passed on as-is, including null or empty;
            // RemoveGraphsByTagFromCharacterNode later matches on it.
            tagInput = AddValueInput<string>("Tag");
        }

        protected override void Execute()
        {
            var c = character.GetCharacter(this);

            if (c == null)
            {
                Error("Cannot add graph to unspawned / broken character instance");
                return;
            }
            
            // Only the graph is checked; the tag input is never validated.
            if (graphInput.value == null)
            {
                Error("Cannot add null graph");
                return;
            }

            c.graphLazyRunner.AddGraphAsset(graphInput.value, tagInput.value);
        }
    }

    [Name("Remove Graphs By Tag From Character", 0)]
    [Category("Quest")]
    [ExecutionPriority(1)]
    public class RemoveGraphsByTagFromCharacterNode : SimpleRaltadexFlowNode
    {
        public CharacterGraphRef character = new CharacterGraphRef();

        ValueInput<string> tagInput;

        protected override void RegisterAdditionalPorts()
        {
            character.RegisterRecordPort("character", this, "Character");

            tagInput = AddValueInput<string>("Tag");
        }

        protected override void Execute()
        {
            var c = character.GetCharacter(this);

            if (c == null)
            {
                Error("Cannot add graph to unspawned / broken character instance");
                return;
            }

            // Removal by tag is handed to the runner, and the tag reaches it unchecked.
            c.graphLazyRunner.RemoveTaggedGraphAssets(tagInput.value);
        }
    }
}
