/*
 * Fires flow outputs when the player starts or stops detecting an NPC, and exposes the detecting
 * character as a value. When the graph starts, the node subscribes to the player's detect events
 * directly if a player exists. Otherwise it defers through the game's player-load event. It
 * unsubscribes when the graph stops. An optional filter restricts both outputs to one referenced
 * character.
 */
using FlowCanvas;
using Garrato.Nodes;
using ParadoxNotion.Design;

namespace Garrato.Questing.Nodes
{
	[Category("Quest")]
	[ContextDefinedOutputs(typeof(Flow))]
	[ExecutionPriority(1)]
	[Name("On Detect", 0)]
	[Color("ff5c5c")]
	public class OnDetectNode : RaltadexFlowNode
	{
		public bool enableDetectedFilter;
		public CharacterGraphRef detectedFilter = new CharacterGraphRef();
		private FlowOutput onDetectStart;
		private FlowOutput onDetectStop;
		private NonPlayerCharacter currentCharacter;
		protected override void RegisterPorts()
		{
			onDetectStart = AddFlowOutput("On Detect Start", "");
			onDetectStop = AddFlowOutput("On Detect Stop", "");
			AddValueOutput("Detector", "detector", () => currentCharacter);
		}

		private void OnNPCDetectStart(CharacterBase character)
		{
			if (enableDetectedFilter && detectedFilter.GetCharacter(this) != character)
			{
				return;
			}
			// The cast gives null for a character that is not a NonPlayerCharacter, and the
			// Detector output then reads null.
			currentCharacter = character as NonPlayerCharacter;
			onDetectStart.Call(default(Flow));
		}

		private void OnNPCDetectStop(CharacterBase character)
		{
			if (enableDetectedFilter && detectedFilter.GetCharacter(this) != character)
				return;
			currentCharacter = character as NonPlayerCharacter;
			onDetectStop.Call(default(Flow));
		}

		public override void OnGraphStarted()
		{
			if (PlayerCharacter.instance != null)
				RegisterEvents();
			else
				GarratoGame.OnPlayerLoad += RegisterEvents;
		}

		public override void OnGraphStoped()
		{
			GarratoGame.OnPlayerLoad -= RegisterEvents;
			// Detect handlers are removed only while a player instance exists.
			if (PlayerCharacter.instance != null)
				UnRegisterEvents();
		}

		void RegisterEvents()
		{
			// Removing the handlers first means a second call leaves one subscription per event
			// rather than two.
			UnRegisterEvents();
			PlayerCharacter.instance.OnNPCDetectStart += OnNPCDetectStart;
			PlayerCharacter.instance.OnNPCDetectStop += OnNPCDetectStop;
		}

		void UnRegisterEvents()
		{
			PlayerCharacter.instance.OnNPCDetectStart -= OnNPCDetectStart;
			PlayerCharacter.instance.OnNPCDetectStop -= OnNPCDetectStop;
		}
	}
}
