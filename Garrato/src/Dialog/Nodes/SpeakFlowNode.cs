/*
 * Flow node that makes the NPC speak a statement, followed by any extra statements, and then
 * continues flow. Each statement is handed to the graph with a continuation that shows the next
 * one, so the chain advances one step per completion and finishes in EndSpeak. With singleScreen,
 * all statements are merged into one text shown at once. An optional animation clip plays on entry
 * and can be stopped when the speech ends.
 */
using Garrato.Avatar;
using Garrato.Nodes;
using FlowCanvas;
using NodeCanvas.Framework;
using NodeCanvas.Tasks.Actions;
using ParadoxNotion;
using ParadoxNotion.Design;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Dialog.Nodes
{
    [Category("Dialog"), ContextDefinedInputs(typeof(Flow)), ContextDefinedOutputs(typeof(Flow)), ExecutionPriority(1)]
    public class SpeakFlowNode : DialogFlowNode
    {
        [HideInInspector] public Statement statement = new Statement("New Speech");
        [HideInInspector] public List<Statement> otherStatements = new List<Statement>();

        private FlowOutput output;
        [HideInInspector] public bool singleScreen;
        [HideInInspector]public bool singleScreenExtraNewline;

        public bool stopAnimationOnLeave = true;
        public AnimationClipSelection playClip = null;
        public bool loopClip;

        /// <summary>
        /// Entering flow, stored so EndSpeak can continue it after the statement chain completes.
        /// </summary>
        private Flow flow;

        public override string name { get; } = string.Format("NPC SPEAK");

        protected override void RegisterPorts()
        {
            var input = AddFlowInput("In", In, "input");
            output = AddFlowOutput("Out", "output");

            PortRow row = new PortRow();
            row.input = input;
            row.output = output;
            row.HideAllLabels();
            row.HideAllIcons();
            row.goToTop = true;

            StartPortRows();
            AddPortRow(row);
        }

        private void In(Flow f)
        {
            flow = f;
            // Single-screen mode applies only when there are extra statements; with none, the
            // normal path shows the main statement alone.
            if(singleScreen && otherStatements.Count > 0)
            {
                SpeechSingleScreen();
                TryPlayAnimation();
                return;
            }

            Statement s = statement.ApplyModifiers(Graph, graphBlackboard);
            // The continuation starts the extra statements at index 0; with an empty list,
            // NextSpeech(0) goes straight to EndSpeak.
            Graph.SetSpeakValue(new StatementInfo(s, () => NextSpeech(0)));
            TryPlayAnimation();
        }

        private void TryPlayAnimation()
        {
            NonPlayerCharacter character = graphAgent as NonPlayerCharacter;
            // Nothing plays unless the agent is an NPC and the selected clip resolves for its
            // avatar.
            if (character != null && playClip != null && playClip.GetClip(character.avatar) != null)
            {
                // With loopClip the looped call runs; otherwise the plain play call runs.
                if (loopClip)
                {
                    character.animator.PlayLoopedOverridingAnimation(playClip, 0.1f, true);
                }
                else
                    character.animator.PlayOverridingAnimation(playClip, 0.1f, true);
                
            }
            
        }

        private void TryStopAnimation()
        {
            NonPlayerCharacter character = graphAgent as NonPlayerCharacter;
            if (character != null && playClip != null && playClip.GetClip(character.avatar) != null)
                character.animator.StopOverridingAnimation(playClip, 0.1f);
        }

        /// <summary>
        /// Chained through callbacks: each statement's continuation calls NextSpeech with the next
        /// index until the list is exhausted.
        /// </summary>
        private void NextSpeech(int index)
        {
            if (index >= otherStatements.Count)
            {
                EndSpeak();
                return;
            }

            Statement s = otherStatements[index].ApplyModifiers(Graph, graphBlackboard);
            Graph.SetSpeakValue(new StatementInfo(s, () => NextSpeech(index + 1)));
        }

        private void SpeechSingleScreen()
        {
            // Line breaks inside each statement are removed, so only the separators added here
            // split lines; e.g. main "A" and extra "B" give "A\nB", or "A\n\nB" with the extra
            // newline.
            string message = statement.text.Replace("\n", "");

            for (int i = 0; i < otherStatements.Count; i++)
            {
                if(singleScreenExtraNewline)
                    message += "\n";

                message += "\n" + otherStatements[i].text.Replace("\n", "");
            }

            // Modifiers are applied once to the merged text as a new statement, built only from
            // the texts of the originals.
            Statement s = new Statement(message).ApplyModifiers(Graph, graphBlackboard);
            Graph.SetSpeakValue(new StatementInfo(s, EndSpeak));
        }

        private void EndSpeak()
        {
            // The stop only happens when the flag is set and the same NPC and clip checks pass as
            // when the clip was played.
            if (stopAnimationOnLeave)
                TryStopAnimation();

            if (HasConnections(output))
            {
                output.Call(flow);
            }
            else
            {
                Graph.TriggerBranchEnd();
            }
        }
    }
}
