/*
 * Embeds a macro graph from a quest into a flow graph as a node, exposing the macro's ports and
 * ticking a private copy of it on each update. The displayed name comes from the quest's macro
 * list by macroID, while the node's actual ports come from the assigned Macro. MakeInstance clones
 * the macro once into the owning graph and points the node's macro reference at that clone. Later
 * port gathering and Update then both work on the copy rather than on the shared asset.
 */
using System;
using System.Collections.Generic;
using FlowCanvas;
using FlowCanvas.Macros;
using NodeCanvas.Framework;
using NodeCanvas.Framework.Internal;
using ParadoxNotion;
using ParadoxNotion.Design;
using UnityEngine;
using Garrato.Nodes;

namespace Garrato.Questing.Nodes
{
	[Category("Quest")]
	[HasRefreshButton]
	[Color("ffe4e1")]
	public class InvokeQuestMacro : MacroNodeWrapper, IGraphAssignable, IUpdatable
	{
		[SerializeField]
		[HideInInspector]
		public Garrato.Nodes.QuestGraphRef quest = new QuestGraphRef();
		[SerializeField]
		[HideInInspector]
		public int macroID;
		[SerializeField]
		private Macro _macro;

		private Macro _currentInstance;

		public override string name
		{
			get
			{
				QuestData quest = this.quest.GetQuest(this);
				// macroID is an index into quest.macros, so an index at or past the end, or an
				// unresolved quest, yields the placeholder name.
				if (quest == null || this.macroID >= quest.macros.Count)
				{
					return "No Macro";
				}
				return "(Q) " + quest.macros[this.macroID].name;
			}
		}

		public override string description
		{
			get
			{
				if (_macro != null && !string.IsNullOrEmpty(_macro.comments))
				{
					return _macro.comments;
				}
				return base.description;
			}
		}

		public Macro macro
		{
			get
			{
				return _macro;
			}
			set
			{
				if (_macro != value)
				{
					_macro = value;
					if (value != null)
					{
						// Ports are gathered again only when a non-null macro is assigned;
						// assigning null leaves the existing ports as they are.
						base.GatherPorts();
					}
				}
			}
		}

		Graph IGraphAssignable.subGraph
		{
			get
			{
				return macro;
			}
			set
			{
				macro = (Macro)value;
			}
		}

		Graph IGraphAssignable.currentInstance
		{
			get
			{
				return _currentInstance;
			}
			set
			{
				_currentInstance = (FlowCanvas.Macros.Macro)value;
			}
		}

		List<BBMappingParameter> IGraphAssignable.variablesMap
		{
			get
			{
				return null;
			}
			set
			{
			}
		}

		BBParameter IGraphAssignable.subGraphParameter
		{
			get
			{
				return null;
			}
		}

		Dictionary<Graph, Graph> IGraphAssignable.instances
		{
			get
			{
				// The single live clone is reported as its own instance.
				return new Dictionary<Graph, Graph>
				{
					[_currentInstance] = _currentInstance
				};
			}
			set
			{
				throw new Exception("Should have not been called");
			}
		}

		public void MakeInstance()
		{
			if (this._currentInstance == null && this.macro != null)
			{
				this._currentInstance = Graph.Clone(this.macro, base.graph);
				// After cloning, _macro points at the clone, so the macro property and the
				// gathered ports refer to the copy; the null check on _currentInstance keeps the
				// clone from being made twice.
				this._macro = _currentInstance;
				base.GatherPorts();
			}
		}

		void IUpdatable.Update()
		{
			if (_currentInstance != null)
			{
				_currentInstance.UpdateGraph();
			}
		}
	}
}
