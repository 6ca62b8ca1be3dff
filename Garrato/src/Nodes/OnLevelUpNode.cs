/*
 * Fires when the player's stats report a level up and exposes the new level through an output. It
 * hooks the stats event at graph start, or on player load when no player exists yet, and detaches
 * from both at graph stop.
 */
using FlowCanvas;
using FlowCanvas.Nodes;
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;

namespace Garrato.Nodes
{
    [Category("Quest")]
    [Name("On Level Up")]
    [Color("ff5c5c")]
    [ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class OnLevelUpNode : RaltadexFlowNode
    {
        private FlowOutput onLevelUpFlow;
        private int currentLevel;

        protected override void RegisterPorts()
        {
            onLevelUpFlow = AddFlowOutput("On Level Up");
            AddValueOutput("Level", () => currentLevel);
        }

        public override void OnGraphStarted()
        {
            if (PlayerCharacter.instance != null)
            {
                PlayerCharacter.instance.Stats.OnLevelUp -= OnLevelUp;
                // Removing before adding keeps one subscription if the graph starts more than
                // once.
                PlayerCharacter.instance.Stats.OnLevelUp += OnLevelUp;
            }
            else
            {
                GarratoGame.OnPlayerLoad -= OnPlayerLoad;
                GarratoGame.OnPlayerLoad += OnPlayerLoad;
            }
        }

        public override void OnGraphStoped()
        {
            GarratoGame.OnPlayerLoad -= OnPlayerLoad;
            if (PlayerCharacter.instance != null)
            {
                PlayerCharacter.instance.Stats.OnLevelUp -= OnLevelUp;
            }
        }

        private void OnPlayerLoad()
        {
            // The load handler stays attached until graph stop, so it hooks the stats again on
            // every player load.
            PlayerCharacter.instance.Stats.OnLevelUp -= OnLevelUp;
            PlayerCharacter.instance.Stats.OnLevelUp += OnLevelUp;
        }

        private void OnLevelUp(int level)
        {
            // Stored before the call so that the Level output reads this level.
            currentLevel = level;
            onLevelUpFlow.Call(new Flow());
        }
    }
}
