/*
 * Runs one conversation on screen and is the view half of a DialogController, which receives three
 * callbacks: statement, choice set and end. Open builds the controller, opens the layer, starts
 * the dialog and pauses the player's animation graph. Each statement is typed out by the
 * PrintTextLoop coroutine. Clicks then move through states held in printingTextOnly and isTyping:
 * the first click completes the text, and the next runs DrawCurrentNode, which either builds the
 * choice buttons or calls the statement's OnComplete. EndDialog undoes what Open set up and closes
 * the layer.
 */
using System.Collections.Generic;
using System;
using Garrato.Dialog;
using System.Collections;
using TMPro;
using UnityEngine.UI;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;
using UnityEngine;

namespace Garrato.UI
{
    [ScanClassForReload]
    public class DialogUI : LayerUI, IPointerClickHandler
    {

        #region Variables

        [Header("References")]
        public GameObject uiGroup;

        public GameObject optionsGroup;

        public TextMeshProUGUI speechText;
        public Image continueImage;

        public DialogFocuser focuser;

        [Header("Prefabs")]
        public GameObject choiceOptionPrefab;

        [Header("Sounds")]
        public List<RaltadexAudioClip> typingSounds;
        [Header("Delays")]
        public float printDelay;

        /// <summary>
        /// Base number of characters revealed per step. The player's dialogSpeedModifier is added
        /// to it in PrintTextLoop.
        /// </summary>
        public int printAmount = 1;
        [Tooltip("How long after a newline to wait")]
        public float afterNewlineDelay;
        [Tooltip("How long after typing is complete will clicking immediately cause going the next node/stage")]
        public float afterTypingDelay;
        /// <summary>
        /// Passed to PauseMouseInput when the layer closes.
        /// </summary>
        public float mouseClickPauseDelay = 1000;


        [Header("Default Goodbye")]
        public string defaultGoodbyeValue = "Goodbye";
        public string defaultGoodbyeSpeak = "Goodbye.";

        [Header("Misc Settings")]
        public float typeSoundDelay;

        //actual internal variables
        private Action<bool> onFinish;
        /// <summary>
        /// Kept so a redraw can stop the running typing loop before starting another or showing the
        /// full text.
        /// </summary>
        private Coroutine textDrawCoroutine;

        /// <summary>
        /// The choice set being shown, or null while only a statement is active. OnSpeakValueSet
        /// clears it.
        /// </summary>
        private MultipleChoiceInfo currentMultipleChoiceInfo;
        private StatementInfo currentSpeakInfo;

        /// <summary>
        /// Read-only from outside. It is set by both Open overloads and used by EndDialog and
        /// OnClose.
        /// </summary>
        public IDialogOwner dialogOwner { get; private set; }

        private DialogController dialogController;

        /// <summary>
        /// True from the first typed character until the loop finishes, including the
        /// afterTypingDelay wait. While it is true, a click completes the text instead of
        /// advancing.
        /// </summary>
        private bool isTyping = false;
        /// <summary>
        /// Gate that stops a new typing sound starting until the previous one's typeSoundDelay has
        /// passed.
        /// </summary>
        private bool playingTypingSound = false;

        /// <summary>
        /// Measures how long the dialog stays open, for the analytics event sent in EndDialog.
        /// </summary>
        private System.Diagnostics.Stopwatch dialogStopwatch;

        //debugging
        [ClearOnReload]
        public static bool debugDisableConditions = false;
        
        public new GameGUIManager Manager => (GameGUIManager)base.Manager;

        /// <summary>
        /// True while the current statement is being typed or is waiting for the player's first
        /// click. False once the node should show its choices or advance.
        /// </summary>
        private bool printingTextOnly = true;

        #endregion

        #region Overrides
        public override PauseType PausesGame()
        {
            return PauseType.LockOnly;
        }

        #region Layer Opening and Closing
        public override void OnOpen()
        {
            base.OnOpen();
        }

        public override void OnClose(bool hidden)
        {
            // Only character owners have a blackboard. The flag is written before the base close
            // runs.
            if (dialogOwner as CharacterBase != null)
            {
                (dialogOwner as CharacterBase).blackboard.SetValue<bool>("playerInteractedWith", true);
            }
            base.OnClose(hidden);
            // After closing, mouse input is paused for mouseClickPauseDelay.
            PlayerCharacter.instance.inputManager.PauseMouseInput(mouseClickPauseDelay);

        }

        public override bool EnableBlurEffect()
        {
            return false;
        }

        public override bool AllowEscape()
        {
            return false;
        }

        public override KeyboundLayerType AllowLayerSwitchKeys()
        {
            return KeyboundLayerType.AllowNone;
        }

        public void HideUI()
        {
            uiGroup.SetActive(false);
        }
        #endregion
        #endregion
        #region Open

        /// <summary>
        /// Starts a new dialog with the provided dialog graphs
        /// </summary>
        /// <param name="dialogOwner"></param>
        /// <param name="dialogGraphInstances"></param>
        /// <param name="onFinish"></param>
        public void Open(IDialogOwner dialogOwner, List<DialogFlowGraph> dialogGraphInstances, Action<bool> onFinish = null)
        {
            // The controller must exist before the private Open, because that method calls
            // StartDialog on it.
            this.dialogOwner = dialogOwner;

            dialogController = new DialogController();
            dialogController.Init(
                dialogOwner,
                dialogGraphInstances,
                OnSpeakValueSet,
                OnMultipleChoiceSet,
                EndDialog
            );

            Open(dialogOwner, onFinish);
        }
        /// <summary>
        /// The layer is opened before StartDialog. Any statement or choice callback reached from
        /// StartDialog lands in DrawCurrentNode, which returns early unless isOpen is set.
        /// </summary>
        private void Open(IDialogOwner dialogOwner, Action<bool> onFinish = null)
        {
            this.onFinish = onFinish;

            this.dialogOwner = dialogOwner;

            base.OpenLayer();

            printingTextOnly = true;

            dialogController.StartDialog();
            // Freezes the player's animation for the whole dialog. EndDialog unpauses it.
            PlayerCharacter.instance.avatar.characterAnimator.animancer.Playable.PauseGraph();

            dialogStopwatch = new System.Diagnostics.Stopwatch();
            dialogStopwatch.Start();
        }

        private void Update()
        {
            // Holding Shift and Tab force-ends the dialog, but only in debug builds or the editor.
            if (Input.GetKey(KeyCode.Tab) && Input.GetKey(KeyCode.LeftShift))
            {
                if (Debug.isDebugBuild || Application.isEditor)
                {
                    Debug.Log("Forced closed dialog");
                    EndDialog(false);
                }
            }
        }

        /// <summary>
        /// Called whenever the dialog manager reaches a point where the player can make a choice
        /// </summary>
        /// <param name="info"></param>
        private void OnMultipleChoiceSet(MultipleChoiceInfo info)
        {
            // currentSpeakInfo is left as it was, so the last statement's text can be shown above
            // the choices.
            currentMultipleChoiceInfo = info;

            DrawCurrentNode();
        }
        /// <summary>
        /// Called whenever the dialog manager reaches a point where text is printed
        /// </summary>
        /// <param name="info"></param>
        private void OnSpeakValueSet(StatementInfo info)
        {
            // For an NPC owner, the NPC's statement modifiers rewrite the statement text in place,
            // before it is stored or typed.
            if ((dialogOwner as NonPlayerCharacter) != null && info != null && info.statement != null)
            {
                var mods = (dialogOwner as NonPlayerCharacter).statementModifiers;
                info.statement.text = DialogStatementModifier.ApplyDialogModifications(mods, info.statement.text);
            }

            // A new statement always restarts in typing mode and drops any pending choices. A null
            // info clears the statement and triggers no redraw.
            printingTextOnly = true;
            currentSpeakInfo = info;
            currentMultipleChoiceInfo = null;
            if (currentSpeakInfo != null)
            {
                DrawCurrentNode();
            }
        }

        #endregion
        #region Dialog UI Updating
        /// <summary>
        /// Called by the button press in DialogOptionUI
        /// </summary>
        /// <param name="index"></param>
        public void OnOptionClick(int index)
        {
            // Index is the option's position in the options list. The value -1 arrives from
            // DrawCurrentNode when no option could be shown.
            if (currentMultipleChoiceInfo != null) currentMultipleChoiceInfo.OnSelect?.Invoke(index);
            else EndDialog(false);
        }

        public void EndDialog(bool success)
        {
            // Integer division gives tenths of a second; for example, 12345 ms becomes 123.
            AnalyticsUtil.SubmitDesignEvent("Dialog", Mathf.Round(dialogStopwatch.ElapsedMilliseconds / 100), dialogOwner.DialogName);
            dialogStopwatch.Stop();
            currentSpeakInfo = null;
            currentMultipleChoiceInfo = null;
            // Both infos are cleared and the controller is stopped before onFinish runs, so a
            // callback that reaches DrawCurrentNode finds nothing to draw.
            dialogController.Stop();

            onFinish?.Invoke(true);

            PlayerCharacter.instance.avatar.characterAnimator.animancer.Playable.UnpauseGraph();
            dialogOwner.SetDialogActive(false);

            if (dialogOwner is NonPlayerCharacter npc && npc.aiController != null)
            {
                npc.aiController.Targetter.ForceAIUpdate();
            }

            // Closing the layer is the last step, after the owner and its AI have been told the
            // dialog is over.
            CloseLayer();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!isOpen) return;

            // Only a click in typing mode does anything. It switches to full mode, and
            // DrawCurrentNode then either completes the text or advances. Clicks on option buttons
            // go through OnOptionClick instead.
            if (printingTextOnly)
            {
                printingTextOnly = false;
                DrawCurrentNode();
            }
        }

        /// <summary>
        /// Updates the dialog to the current node
        /// </summary>
        public void DrawCurrentNode()
        {
            // Works as a small state machine. In typing mode with a statement, it restarts the
            // typing loop. Otherwise it shows the full text: if typing was still running, it only
            // completes the text and returns to typing mode, so the next click advances. With
            // typing done, it advances through OnComplete or builds the choice buttons.
            if (!isOpen) return;

            uiGroup.SetActive(true);

            //close the dialog if we are done
            if (currentSpeakInfo == null && currentMultipleChoiceInfo == null)
            {
                EndDialog(true);

                return;
            }
            //showing text only (player hasn't accepted)
            if (printingTextOnly && currentSpeakInfo != null)
            {
                if (textDrawCoroutine != null)
                    StopCoroutine(textDrawCoroutine);

                // StartCoroutine runs PrintTextLoop up to its first yield straight away. For an
                // empty statement, the loop has already set printingTextOnly to false and emptied
                // the text by the checks below, so the node advances in this same call.
                if (isActiveAndEnabled)
                {
                    textDrawCoroutine = StartCoroutine(PrintTextLoop());
                }
            }
            //player is choosing from multiple things.. showing continue OR waiting for player to skip through text
            else
            {


                continueImage.enabled = true;

                if (textDrawCoroutine != null)
                    StopCoroutine(textDrawCoroutine);

                if (currentSpeakInfo == null)
                {
                    speechText.text = "";
                }
                else
                {
                    speechText.text = GarratoMasterData.Instance.ApplyColorCodes(currentSpeakInfo.statement.text);
                }

                // A click that lands during typing, or during the afterTypingDelay wait, ends here
                // with the full text shown. printingTextOnly goes back to true so the next click
                // can advance.
                if (isTyping)
                {
                    isTyping = false;
                    printingTextOnly = true;
                    return;
                }
            }
            // An empty text object is hidden entirely. This covers a choice set with no statement
            // and an empty statement.
            if (speechText.text == "")
            {
                speechText.gameObject.SetActive(false);
            }
            else
            {
                speechText.gameObject.SetActive(true);
            }


            //delete old choices
            foreach (Transform child in optionsGroup.transform)
            {
                Destroy(child.gameObject);
            }

            //return if we are only printing
            if (printingTextOnly && currentSpeakInfo != null)
            {
                return;
            }

            continueImage.enabled = false;
            isTyping = false;
            playingTypingSound = false;

            //print out choices

            if (currentMultipleChoiceInfo == null || currentMultipleChoiceInfo.options.Count == 0)
            {
                // With no choices, a statement hands control back to the controller through
                // OnComplete. With neither, the layer just closes.
                if (currentSpeakInfo != null)
                {
                    currentSpeakInfo.OnComplete();
                }
                else
                {
                    CloseLayer();
                }
                return;
            }

            bool anyShown = false;

            //print each choice
            int index = 0;
            foreach (Statement statement in currentMultipleChoiceInfo.options)
            {
                // Null options are skipped but still take an index, so each button's index keeps
                // matching the statement's position in options.
                if (statement == null)
                {
                    index++;
                    continue;
                }
                // Set before the component check, so a prefab without DialogOptionUI still counts
                // as shown.
                anyShown = true;

                GameObject choiceGO = Instantiate(choiceOptionPrefab, optionsGroup.transform);
                DialogOptionUI dialogOptionUI = choiceGO.GetComponent<DialogOptionUI>();

                if (dialogOptionUI == null)
                {
                    Debug.LogError("Could not find DialogOptionUI Monobehavior on DialogUI's " + choiceGO.name);
                    index++;
                    continue;
                }
                string value = statement.text;
                value = GarratoMasterData.Instance.ApplyColorCodes(statement.text);

                value = DialogStatementModifier.ApplyDialogModifications(PlayerCharacter.instance.statementModifiers, value);

                // The controller reports whether this choice id was already entered, and the
                // button is drawn grayed out if so.
                bool grayedOut = dialogController.ChoiceEntered(statement.id);

                dialogOptionUI.Init(value, statement.icon?.icon, index, this, grayedOut);

                index++;
            }

            // If every option was null, -1 is sent to the choice set's OnSelect, so the dialog is
            // not left with no buttons.
            if (!anyShown)
            {
                OnOptionClick(-1);
            }
        }

        /// <summary>
        /// Creates and handles the printing of text one by one
        /// </summary>
        /// <returns></returns>
        private IEnumerator PrintTextLoop()
        {
            continueImage.enabled = false;

            // Color codes are applied before measuring, so any rich-text tags they produce are
            // counted and revealed whole.
            string speechString = GarratoMasterData.Instance.ApplyColorCodes(currentSpeakInfo.statement.text);

            // A null or empty result sets full mode, and the caller in DrawCurrentNode then
            // advances at once.
            if (speechString == null)
            {
                this.printingTextOnly = false;
                speechText.text = "";
                isTyping = false;

                yield break;
            }
            int totalIndex = speechString.Length;

            if (totalIndex == 0)
            {
                this.printingTextOnly = false;
                speechText.text = "";
                isTyping = false;

                yield break;
            }

            isTyping = true;

            bool newLineNext = false;
            // The step is printAmount plus the speed setting, rounded and kept at least 1. For
            // example, 1 + 1.6 rounds to 3 characters per step, and 1 + (-3) gives -2, which
            // becomes 1.
            int spedUpPrintAmount = Math.Max(1, Mathf.RoundToInt(printAmount + GarratoSettings.currentGameSettings.dialogSpeedModifier));

            for (int i = 0; i < totalIndex; i += spedUpPrintAmount)
            {
                int endIndex = i + spedUpPrintAmount;
                if (endIndex >= totalIndex)
                {
                    endIndex = totalIndex;
                }

                if (newLineNext)
                {
                    newLineNext = false;
                    yield return new WaitForSecondsRealtime(afterNewlineDelay);
                }

                //stop at newlines so the pause happens after them
                int newlineIndex = speechString.Substring(i, endIndex - i).IndexOf("\n");
                // With a step of one, each chunk is a single character, so a newline always sits
                // at offset 0. The delay then runs before it is shown, unless the next character
                // is also a newline. In a larger chunk, the visible end is pulled back and the
                // delay waits for the next step.
                if (newlineIndex != -1)
                {
                    bool doubleNewline = i != speechString.Length - 1 && speechString[i + 1] == '\n';
                    if (!doubleNewline && newlineIndex != 0)
                    {
                        endIndex -= newlineIndex;
                        newLineNext = true;
                    }
                    else if (!doubleNewline)
                    {
                        yield return new WaitForSecondsRealtime(afterNewlineDelay);
                    }
                }

                //print rich text tags whole
                int tagStart = speechString.Substring(i, endIndex - i).IndexOf('<');
                // When a '<' falls in the chunk, the visible end is pushed past the matching '>',
                // so a tag is never cut off. With step 1 and '<' at i, endIndex becomes i + 1 +
                // tagEnd, just past the '>'. i is also moved forward.
                if (tagStart != -1)
                {
                    int tagEnd = speechString.Substring(i + tagStart, speechString.Length - (i + tagStart)).IndexOf('>');
                    if (tagEnd != -1)
                    {
                        endIndex += tagEnd;
                        i += tagEnd - tagStart - 1;
                    }
                }

                //keep the rest of the text in place but invisible
                if (speechString.Length - endIndex > 0)
                {
                    string hiddenText = speechString.Substring(endIndex, speechString.Length - endIndex);
                    hiddenText = Regex.Replace(hiddenText, "<(.*?)>", string.Empty);
                    speechText.text = speechString.Substring(0, endIndex) + "<alpha=#00>" + hiddenText;
                }
                else
                {
                    speechText.text = speechString;
                }

                if (!playingTypingSound && GarratoSettings.currentGameSettings.dialogClick)
                {
                    StartCoroutine(PlayTypeSound());
                }

                // All waits use real time, so Time.timeScale does not stretch the typing.
                yield return new WaitForSecondsRealtime(printDelay);
            }

            // isTyping stays true through this wait, so a click here still only completes the text
            // rather than advancing.
            yield return new WaitForSecondsRealtime(afterTypingDelay);

            if (GarratoSettings.currentGameSettings.dialogClick)
            {
                StartCoroutine(PlayTypeSound());
            }

            isTyping = false;

            continueImage.enabled = true;
        }
        /// <summary>
        /// Plays one random clip from typingSounds and holds the playingTypingSound gate for
        /// typeSoundDelay seconds.
        /// </summary>
        IEnumerator PlayTypeSound()
        {
            playingTypingSound = true;

            SoundManager.PlayAudio(typingSounds, MixerGroup.ui, 1f);

            yield return new WaitForSecondsRealtime(typeSoundDelay);

            playingTypingSound = false;
        }

        [System.Serializable]
        public class ColorCode
        {
            /// <summary>
            /// Start and end markers, each paired with a replacement below. It is serializable so
            /// lists of it can be edited in the inspector.
            /// </summary>
            public string start;
            public string end;

            public string replaceWithStart;
            public string replaceWithEnd;
        }
        #endregion
    }
}
