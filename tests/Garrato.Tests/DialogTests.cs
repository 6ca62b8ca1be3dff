/*
 * Drives an NPC conversation end to end. A dialog graph is built in code and attached to the NPC's
 * character graphs at start. The player opens it with E, then moves it along by clicking the
 * dialog panel and one of the answer buttons. BuildDialog wires a greeting, a question, a two-way
 * choice, one reply per answer and a finish node that closes the dialog; Speak adds the plain
 * lines, and Click is the two-press step that passes one typed-out line. Both tests check the
 * spoken text at each step and that the UI layer is back to the HUD at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Garrato.Dialog;
using Garrato.Dialog.Nodes;
using Garrato.Nodes;
using Garrato.Player;
using Garrato.UI;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Garrato.Tests
{
    public class DialogTests : GameTest
    {

        /// <summary>
        /// Adds a speak node holding the given text; the caller wires its "input" and "output"
        /// ports itself.
        /// </summary>
        internal static SpeakFlowNode Speak(DialogFlowGraph graph, string text)
        {
            SpeakFlowNode node = graph.AddNode<SpeakFlowNode>();
            node.statement = new Statement(text);
            return node;
        }

        /// <summary>Greeting, then a question with two answers; each answer gets its own reply and the dialog finishes.</summary>
        internal static DialogFlowGraph BuildDialog()
        {
            DialogFlowGraph graph = GameContent.Ship(ScriptableObject.CreateInstance<DialogFlowGraph>());
            GreetingFlowNode greeting = graph.AddNode<GreetingFlowNode>();
            greeting.EditorGetStatement().text = "Well met.";
            SpeakFlowNode question = Speak(graph, "Seen the gate?");
            MultipleChoiceFlowNode choice = graph.AddNode<MultipleChoiceFlowNode>();
            // The choice list is a private field, so it is read by reflection and the answers are
            // appended in place; the tests rely on "Yes." being port "0" and "No." port "1" below.
            var choices = (List<Choice>)typeof(MultipleChoiceFlowNode).GetField("availableChoices", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(choice);
            choices.Add(new Choice(new Statement("Yes.")));
            choices.Add(new Choice(new Statement("No.")));
            SpeakFlowNode yes = Speak(graph, "Then go through it.");
            SpeakFlowNode no = Speak(graph, "It is north.");
            FinishDialogFlowNode finish = graph.AddNode<FinishDialogFlowNode>();
            // The finish node closes the dialog (unset, it goes back to the topic list).
            typeof(FinishDialogFlowNode).GetField("closeDialog", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(finish, true);
            // Port names differ by node type: the greeting uses "Out", speak nodes
            // "input"/"output", the finish node "In". Both replies lead into the same finish node.
            graph.ConnectPorts(greeting, "Out", question, "input");
            graph.ConnectPorts(question, "output", choice, "input");
            graph.ConnectPorts(choice, "0", yes, "input");
            graph.ConnectPorts(choice, "1", no, "input");
            graph.ConnectPorts(yes, "output", finish, "In");
            graph.ConnectPorts(no, "output", finish, "In");
            return graph;
        }

        [Fact]
        public void ThePlayerTalksToAnNPCChoosesAnAnswerAndTheDialogEnds()
        {
            NonPlayerCharacter npc = NPCTests.StartWithNPC(dataPath, data =>
                GameContent.ListParam(data.characterGraphs, new List<CharacterGraphContainer> { new CharacterGraphContainer { graph = BuildDialog() } }));
            DialogUI dialog = GarratoGame.instance.gameUI.dialogPanel;
            // Pressing E with the NPC present opens the dialog panel as the top UI layer.
            Program.Run("press E");
            Assert.True(dialog.isOpen);
            Assert.Same(dialog, GarratoGame.instance.gameUI.CurrentLayer);
            // The greeting is typed out; a click on the panel shows it whole, the next continues.
            PlayerLoop.Run(2f);
            Assert.Equal("Well met.", dialog.speechText.text);
            // One Click passes the greeting, so the question shows next.
            Click(dialog);
            Assert.Equal("Seen the gate?", dialog.speechText.text);
            // Passing the question brings up the answers, one option per choice, in the order they
            // were added.
            Click(dialog);
            DialogOptionUI[] options = dialog.optionsGroup.GetComponentsInChildren<DialogOptionUI>();
            Assert.Equal(new[] { "Yes.", "No." }, Array.ConvertAll(options, o => o.textObject.text));

            // Choosing "No." takes its branch: its reply, then the dialog finishes and the layer closes.
            options[1].OnPointerClick(null);
            // As with the greeting, two seconds let the reply type out in full before its text is
            // checked.
            PlayerLoop.Run(2f);
            Assert.Equal("It is north.", dialog.speechText.text);
            Click(dialog);
            Assert.False(dialog.isOpen);
            Assert.IsType<GameHUD>(GarratoGame.instance.gameUI.CurrentLayer);
        }

        [Fact]
        public void TheDialogOfAnNPCWithoutAStateGraphEndsAsWell()
        {
            // Without a state graph the NPC has no AI controller.
            NonPlayerCharacter npc = NPCTests.StartWithNPC(dataPath, data =>
            {
                // The state graph is cleared in the same setup that attaches the dialog, so the
                // NPC is built without it.
                GameContent.Param(data.stateGraph, null);
                GameContent.ListParam(data.characterGraphs, new List<CharacterGraphContainer> { new CharacterGraphContainer { graph = BuildDialog() } });
            });
            Assert.Null(npc.aiController);
            DialogUI dialog = GarratoGame.instance.gameUI.dialogPanel;
            Program.Run("press E");
            PlayerLoop.Run(2f);
            // Two Clicks pass the greeting and the question, as in the first test.
            Click(dialog);
            Click(dialog);
            // Option 0 is "Yes.", whose branch replies "Then go through it.".
            dialog.optionsGroup.GetComponentsInChildren<DialogOptionUI>()[0].OnPointerClick(null);
            PlayerLoop.Run(2f);
            Assert.Equal("Then go through it.", dialog.speechText.text);
            Click(dialog);
            Assert.False(dialog.isOpen);
            Assert.IsType<GameHUD>(GarratoGame.instance.gameUI.CurrentLayer);
            NoErrors();
        }

        /// <summary>
        /// The first press shows a line still being typed in full and the second moves on, each
        /// followed by 0.5 s of frames, so one call passes exactly one line.
        /// </summary>
        internal static void Click(DialogUI dialog)
        {
            dialog.OnPointerClick(null);
            PlayerLoop.Run(0.5f);
            dialog.OnPointerClick(null);
            PlayerLoop.Run(0.5f);
        }
    }
}
