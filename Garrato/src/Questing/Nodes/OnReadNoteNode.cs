/*
 * Fires a flow output whenever any note item is read, optionally only for one note data asset, and
 * exposes the note that was read.
 */
using FlowCanvas;
using Garrato.Nodes;
using Garrato.Item;
using Garrato.RecordSystem;
using ParadoxNotion.Design;

namespace Garrato.Questing.Nodes
{
	[Category("Quest")]
	[Name("On Read Note", 0)]
	[Color("ff5c5c")]
	[ContextDefinedOutputs(typeof(Flow))]
	[ExecutionPriority(1)]
	public class OnReadNoteNode : RaltadexFlowNode
	{
		public bool enableFilter;
		[ShowIf("enableFilter", 1)]
		public NoteItemData itemFilter;
		private FlowOutput startFlow;
		private NoteItem note;

		protected override void RegisterPorts()
		{
			startFlow = AddFlowOutput("On Start", "");
			AddValueOutput("Note", "note", () => note);
		}

		public override void OnGraphStarted()
		{
			// Removing before adding keeps a restarted graph from subscribing twice to the static
			// event.
			NoteItem.OnReadNote -= OnReadNote;
			NoteItem.OnReadNote += OnReadNote;
		}

		public override void OnGraphStoped()
		{
			NoteItem.OnReadNote -= OnReadNote;
		}

		private void OnReadNote(NoteItem item)
		{
			if (enableFilter && item.itemData != itemFilter)
				return;
			note = item;
			startFlow.Call(default(Flow));
		}
	}
}
