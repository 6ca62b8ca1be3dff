/*
 * Event node that listens for a message type named by a serialized string and fires On Trigger
 * whenever that message is sent. It exposes the message's arguments as value outputs. The port
 * layout comes from the type's MessageUsageAttribute. The listener is added when the graph starts
 * and removed when it stops. The last received argument array is kept so the outputs can read it
 * after triggering.
 */
using NodeCanvas;
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;
using FlowCanvas;
using System;
using System.Reflection;

namespace Garrato.Nodes
{
	[Color("ff5c5c")]
	[ContextDefinedOutputs(typeof(Flow))]
	[Category("Garrato")]
	[Name("Message Subscription Node", 0)]
	public class MessageSubscriptionNode : RaltadexFlowNode
	{
		/// <summary>
		/// messageName is resolved with Type.GetType, so it must be a name that method can find. An
		/// empty name leaves the node with only its trigger output.
		/// </summary>
		public MessageReference message = new MessageReference();

		private FlowOutput flowOutput;
		private object[] lastMessageContents;

		public override string name
        {
			get
            {
				if(!string.IsNullOrEmpty(message.messageName))
                {
					return message.messageName + " Subscription";
                }
                else
                {
					return "Message Subscription (NONE)";
				}
            }
        }

        /// <summary>
        /// Editor-time check that reports a message type name that does not resolve or lacks the
        /// usage attribute.
        /// </summary>
        public override void OnValidate(Graph flowGraph)
        {
            base.OnValidate(flowGraph);

			if (!string.IsNullOrEmpty(message.messageName))
			{
				Type t = Type.GetType(message.messageName);
				if (t == null)
				{
					LogValidation($"Message Reference of type {message.messageName} does not exist");
					return;
				}

				if (t.GetCustomAttributes(typeof(MessageUsageAttribute), false).Length == 0)
				{
					LogValidation($"Message Reference of type {message.messageName} is invalid: does not contain a Usage attribute");
					return;
				}
			}
		}

        protected override void RegisterPorts()
        {
			flowOutput = AddFlowOutput("On Trigger");

			if(!string.IsNullOrEmpty(message.messageName))
            {
				Type messageType = Type.GetType(message.messageName);
				if (messageType == null)
					return;

				object[] attributes = messageType.GetCustomAttributes(typeof(MessageUsageAttribute), false);
				if (attributes == null || attributes.Length == 0)
					return;

				MessageUsageAttribute usage = attributes[0] as MessageUsageAttribute;

				// Adds one output per declared argument, keyed argument_0, argument_1 and so on.
				// index is copied on each iteration so each delegate reads its own slot rather
				// than the final loop value.
				for (int i = 0; i < usage.Arguments.Length; i++)
				{
					int index = i;
					AddValueOutput(usage.Arguments[i].Name, string.Format("argument_{0}", i), usage.Arguments[i], delegate
					{
						return GetMessageArgumentValue(index);
					});
				}
			}
			
        }

		public override void OnGraphStarted()
		{
			if (string.IsNullOrEmpty(message.messageName))
				return;

			Type messageType = Type.GetType(message.messageName);
			if (messageType == null) 
				return;

			// A new delegate is built for the same method on this instance. Removal in
			// OnGraphStoped matches it because delegates with the same target and method compare
			// equal.
			MessagingSystem.AddListener(messageType, new Action<object[]>(OnTrigger));
		}

		public override void OnGraphStoped()
		{
			if (string.IsNullOrEmpty(message.messageName))
				return;

			Type messageType = Type.GetType(message.messageName);
			if (messageType == null)
				return;

			MessagingSystem.RemoveListener(messageType, new Action<object[]>(OnTrigger));
		}

		private void OnTrigger(object[] arguments)
        {			
			// Stored before the output is called so downstream nodes read this message's arguments
			// through the value outputs.
			lastMessageContents = arguments;
			// A fresh Flow is started for each message.
			flowOutput.Call(new Flow());
		}

		private object GetMessageArgumentValue(int index)
        {
			// Indexes the stored array directly. Reads are valid only after a message has arrived
			// and for indices within its arguments.
			return lastMessageContents[index];
		}
	}
}
