/*
 * Supplies a boolean value for quest flow graphs that reports whether the player currently has any
 * character in its line-of-sight list, optionally requiring one referenced character to be among
 * them.
 */
using System;
using FlowCanvas;
using Garrato.Nodes;
using ParadoxNotion.Design;

namespace Garrato.Questing.Nodes
{
	[Category("Quest")]
	[ContextDefinedOutputs(typeof(Flow))]
	[ExecutionPriority(1)]
	[Name("Check is Detected", 0)]
	[Color("ff5c5c")]
	public class CheckIsDetected : RaltadexFlowNode
	{
		public bool enableDetectedFilter;
		public CharacterGraphRef detectedFilter = new CharacterGraphRef();
		protected override void RegisterPorts()
		{
			AddValueOutput("Passes", "passes", IsDetected);
		}

		private bool IsDetected()
		{
			if (PlayerCharacter.instance != null)
			{
				if (PlayerCharacter.instance.characters_los.Count == 0)
					return false;
				// With the filter off, any non-empty list passes; with it on, only the referenced
				// character's presence counts.
				return !enableDetectedFilter || PlayerCharacter.instance.characters_los.Contains(detectedFilter.GetCharacter(this));
			}
			return false;
		}
	}
}
