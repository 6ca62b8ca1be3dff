/*
 * Builds small flow graphs in code, starts them from a StartEvent whose Once output fires when the
 * graph starts, and checks what the nodes did. A probe node supplies the branch condition and
 * records which of its flow inputs was called, so each test reads the result straight off the
 * probe or the data it touched.
 */
using FlowCanvas;
using FlowCanvas.Nodes;
using Garrato.AI;
using Garrato.Nodes;
using Garrato.Questing.Nodes;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Garrato.Tests
{
    public class GraphTests
    {
        /// <summary>Feeds a condition into the graph and records which branch the flow reached.</summary>
        private class Probe : FlowNode
        {
            public bool firstCondition;
            public string reached;

            protected override void RegisterPorts()
            {
                AddValueOutput<bool>("condition", () => firstCondition);
                AddFlowInput("first", flow => reached = "first");
                AddFlowInput("second", flow => reached = "second");
                AddFlowInput("else", flow => reached = "else");
            }
        }

        /// <summary>
        /// Wires Start to the branch input, the probe's condition into row 0, and rows 0, 1 and
        /// Else back into the probe, then returns the name of the input reached, or null if none
        /// ran. Reset comes first so each call begins with an empty player loop.
        /// </summary>
        private static string RunBranch(bool firstCondition)
        {
            PlayerLoop.Reset();
            ObjectFlowGraph graph = ScriptableObject.CreateInstance<ObjectFlowGraph>();
            StartEvent start = graph.AddNode<StartEvent>();
            MultiBranchNode branch = graph.AddNode<MultiBranchNode>();
            // Two rows give flow outputs 0 and 1 plus Else; only row 0 gets a condition link.
            branch.count = 2;
            Probe probe = graph.AddNode<Probe>();
            probe.firstCondition = firstCondition;
            graph.ConnectPorts(start, "Once", branch, "input");
            graph.ConnectPorts(probe, "condition", branch, "0");
            graph.ConnectPorts(branch, "0", probe, "first");
            graph.ConnectPorts(branch, "1", probe, "second");
            graph.ConnectPorts(branch, "Else", probe, "else");

            graph.StartGraph(new GameObject("quest").transform, null);
            return probe.reached;
        }

        [Fact]
        public void MultiBranchTakesTheFirstRowThatPasses()
        {
            Assert.Equal("first", RunBranch(true));
            // The second row has no link, so it passes once the first fails.
            Assert.Equal("second", RunBranch(false));
        }

        [Fact]
        public void SetPackageDataGivesThePackageInstanceTheValuesOfItsEnabledPorts()
        {
            PlayerLoop.Reset();
            ObjectFlowGraph graph = ScriptableObject.CreateInstance<ObjectFlowGraph>();
            StartEvent start = graph.AddNode<StartEvent>();
            SetPackageDataNode set = graph.AddNode<SetPackageDataNode>();
            set.packageAsset = ScriptableObject.CreateInstance<FollowPackage>();
            set.enabledDataIds.Add("followPosition");
            FollowPackage package = ScriptableObject.CreateInstance<FollowPackage>();
            // The inputs are set directly on the node rather than linked from other nodes;
            // inst_followPosition is the port that belongs to the followPosition id enabled above.
            set.SetInputValue<AIPackageAsset>("package_inst", package);
            set.SetInputValue("inst_followPosition", new Vector3(1, 2, 3));
            graph.ConnectPorts(start, "Once", set, "In");

            graph.StartGraph(new GameObject("quest").transform, null);
            Assert.Equal(new Vector3(1, 2, 3), package.InstanceData.followPosition);
        }
    }
}
