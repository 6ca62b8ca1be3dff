/*
 * Runs the graphics benchmark in GraphicsOptionTester inside a player build and reports on it to a
 * connected editor through PlayerConnection. Commands arrive as ASCII text on one Guid channel and
 * reach StartTest or StopTest through OnMessageEvent. Status goes back on the other channel as
 * "start", then "percentage <value>" after each measured value, then "success " plus the JSON
 * results, or "stop". Player input is disabled when a test starts and enabled again by OnComplete
 * or StopTest.
 */
using UnityEngine;
using System;
using UnityEngine.Networking.PlayerConnection;
using System.Text;
using Garrato.UI;
using Sirenix.Serialization;

namespace Garrato
{
    public class BuildOptionTester : MonoBehaviour
    {
        public static readonly Guid kMsgSendEditorToPlayer = new Guid("34d9b47f923142ff847c0d1f8b0554d9");
        public static readonly Guid kMsgSendPlayerToEditor = new Guid("12871ffeaf0c489189579946d8e0840f");

        void OnEnable()
        {
            // Handlers are registered only in a player that is connected when this component
            // enables, never in the editor.
            if (!Application.isEditor && PlayerConnection.instance.isConnected)
            {
                PlayerConnection.instance.Register(kMsgSendEditorToPlayer, OnMessageEvent);
            }
        }

        void OnDisable()
        {
            if (!Application.isEditor && PlayerConnection.instance.isConnected)
            {
                PlayerConnection.instance.Unregister(kMsgSendEditorToPlayer, OnMessageEvent);
            }
        }

        public void StartTest(bool allCombinations)
        {
            GraphicsOptionTester.StartTest(allCombinations, OnComplete, UpdatePercentage);
            if (PlayerConnection.instance.isConnected)
            {
                PlayerConnection.instance.Send(kMsgSendPlayerToEditor, Encoding.ASCII.GetBytes("start"));
            }
            PlayerCharacter.instance.currentController.DisableInput();
            MessagingSystem.SendLegacyMessage(new GenericMessage { content = "Starting Graphics Test"});
        }

        void UpdatePercentage(float percentage)
        {
            // Called after each measured value; with 3 of 8 values done, the text carries 0.375.
            PlayerConnection.instance.Send(kMsgSendPlayerToEditor, Encoding.ASCII.GetBytes("percentage " + percentage));
        }

        void OnComplete(GraphicsOptionTester.GraphicsOptionTestResults results)
        {
            var sendString = "success ";

            // Odin writes the results to JSON bytes, which are decoded to text so they can follow
            // the "success " prefix in a single message.
            var bytes = SerializationUtility.SerializeValue<GraphicsOptionTester.GraphicsOptionTestResults>(results, DataFormat.JSON);
            sendString += Encoding.UTF8.GetString(bytes, 0, bytes.Length);
            PlayerConnection.instance.Send(kMsgSendPlayerToEditor, Encoding.ASCII.GetBytes(sendString));
            MessagingSystem.SendLegacyMessage(new GenericMessage { content = "Completed Graphics Test Successfully" });
            PlayerCharacter.instance.currentController.EnableInput();
        }

        public void StopTest()
        {
            GraphicsOptionTester.StopTest();
            if (PlayerConnection.instance.isConnected)
            {
                PlayerConnection.instance.Send(kMsgSendPlayerToEditor, Encoding.ASCII.GetBytes("stop"));
                // After this the player ignores editor commands until OnEnable registers the
                // handler again.
                PlayerConnection.instance.Unregister(kMsgSendEditorToPlayer, OnMessageEvent);
            }
            MessagingSystem.SendLegacyMessage(new GenericMessage { content = "Stopped Graphics Test" });
            PlayerCharacter.instance.currentController.EnableInput();
        }

        void OnMessageEvent(MessageEventArgs args)
        {
            // Commands must match exactly and other text is ignored. A remote start always runs
            // with allCombinations false.
            var receiveString = Encoding.ASCII.GetString(args.data);

            if (receiveString == "start")
            {
                StartTest(false);
            }
            if (receiveString == "stop")
            {
                StopTest();
            }
        }
    }
}
