/*
 * A modal message box driven through static methods that find the scene's instance, whether active
 * or not. Opening pauses the game if it was running, fills in the title, message and button
 * labels, and clears the previous controls. It can also build sliders, toggles, text inputs and
 * dropdowns from DialogMessageObject descriptions. OK closes the box, then calls the plain
 * callback or passes the control values, in creation order, to the list callback. Cancel closes
 * the box and calls the cancel callback. Closing undoes the pause only if this box caused it.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
    [ScanClassForReload]
    public class DialogMessageUI : MonoBehaviour
    {
        /// <summary>
        /// Set on open and cleared on close or destroy. It is static, so all instances share it.
        /// </summary>
        [ClearOnReload]
        public static bool isOpen;
        [SerializeField] private TMP_Text titleText;
        [SerializeField] private TMP_Text messageText;
        [SerializeField] private Button okButton;
        [SerializeField] private Button cancelButton;
        [SerializeField] private Transform objectContainer;

        [Header("Sounds")]
        [SerializeField] private List<RaltadexAudioClip> onOpenSounds;
        [SerializeField] private List<RaltadexAudioClip> onCloseCancelSounds;
        [SerializeField] private List<RaltadexAudioClip> onCloseSuccessSounds;

        [Header("Construction")]
        [SerializeField] private GameObject labelPrefab;
        [SerializeField] private GameObject dividerPrefab;
        [SerializeField] private GameObject sliderPrefab;
        [SerializeField] private GameObject textInputPrefab;
        [SerializeField] private GameObject togglePrefab;
        [SerializeField] private GameObject dropdownPrefab;

        [Header("Fade Screen")]
        public Transform behindScreenTransform;
        public Transform inFrontScreenTransform;
        public FadingScreenUI fadingScreen;

        /// <summary>
        /// Value-bearing controls in creation order; labels and dividers are not included. It is
        /// null for plain dialogs, which tells OnOkButtonClick not to collect values.
        /// </summary>
        private List<Component> dialogObjects;

        /// <summary>
        /// Labels read from the buttons the first time a box opens, so a custom label never becomes
        /// the default for later boxes.
        /// </summary>
        private string defaultOk;
        private string defaultCancel;

        private Action onOk;
        private Action onCancel;
        private Action<List<object>> onOkObjects;

        /// <summary>
        /// Records whether this box paused the game, so CloseDialog unpauses only in that case.
        /// </summary>
        private bool pausedGame;

        public static void OpenCancelableDialogMessage(string title, string message, Action onOk = null, Action onCancel = null, string customOk = null, string customCancel = null, bool onTopOfFader = false)
        {
            // FindObjectOfType(true) also finds the box while its GameObject is inactive, as it is
            // after CloseDialog.
            FindObjectOfType<DialogMessageUI>(true).OpenDialogMessage(title, message, true, onOk, onCancel, customOk, customCancel, onTopOfFader);
        }

        public static void OpenDialogMessage(string title, string message, Action onOk = null, string customOk = null, bool onTopOfFader = false)
        {
            FindObjectOfType<DialogMessageUI>(true).OpenDialogMessage(title, message, false, onOk, null, customOk, null, onTopOfFader);
        }

        public static void OpenCancelableDialogMessage(string title, string message, List<DialogMessageObject> objects, Action<List<object>> onOk = null, Action onCancel = null, string customOk = null, string customCancel = null, bool onTopOfFader = false)
        {
            FindObjectOfType<DialogMessageUI>(true).OpenDialogMessage(title, message, objects, true, onOk, onCancel, customOk, customCancel, onTopOfFader);
        }

        public static void OpenDialogMessage(string title, string message, List<DialogMessageObject> objects, Action<List<object>> onOk = null, string customOk = null, bool onTopOfFader = false)
        {
            FindObjectOfType<DialogMessageUI>(true).OpenDialogMessage(title, message, objects, false, onOk, null, customOk, null, onTopOfFader);
        }

        public static void CloseCurrentDialog(bool success)
        {
            FindObjectOfType<DialogMessageUI>(true).CloseDialog(success);
        }

        public void OpenDialogMessage(string title, string message, bool cancelable = false, Action onOk = null, Action onCancel = null, string customOk = null, string customCancel = null, bool onTopOfFader = false)
        {
            // First open with the game running: the game is paused and pausedGame is set. Second
            // open while the first is still up: the game is already paused and isOpen is true, so
            // pausedGame stays true and the later close still unpauses. Game already paused with
            // no box open: pausedGame is false, so closing leaves the pause in place.
            if (GarratoGame.instance != null && !GarratoGame.instance.isPaused)
            {
                pausedGame = true;
                GarratoGame.instance.PauseGame(true, true);
            }
            else if (!isOpen)
            {
                pausedGame = false;
            }

            gameObject.SetActive(true);
            titleText.text = title;
            messageText.text = message;

            if (defaultOk == null)
            {
                defaultOk = okButton.GetComponentInChildren<TMP_Text>().text;
            }

            if (defaultCancel == null)
            {
                // Passes true to include inactive children, since a previous non-cancelable box
                // may have hidden the cancel button.
                defaultCancel = cancelButton.GetComponentInChildren<TMP_Text>(true).text;
            }

            this.onOk = onOk;
            this.onCancel = onCancel;
            okButton.GetComponentInChildren<TMP_Text>().text = customOk != null ? customOk : defaultOk;
            cancelButton.GetComponentInChildren<TMP_Text>(true).text = customCancel != null ? customCancel : defaultCancel;
            cancelButton.gameObject.SetActive(cancelable);

            SoundManager.PlayAudio(onOpenSounds, MixerGroup.ui);

            // Reset so that a plain dialog opened after a control dialog neither keeps old
            // controls nor reports values.
            onOkObjects = null;
            dialogObjects = null;

            // Destroy takes effect at the end of the frame, so the child count does not shift
            // during this loop. Controls created right after in the same frame exist alongside the
            // old ones until then.
            for (int i = 0; i < objectContainer.childCount; i++)
            {
                Destroy(objectContainer.GetChild(i).gameObject);
            }

            // Re-enabled on every open, since failed validation in an earlier box may have
            // disabled it.
            okButton.interactable = true;

            isOpen = true;

            // Hop to other canvas if we're splashing the screen
            if(fadingScreen != null
                && inFrontScreenTransform != null
                && onTopOfFader)
            {
                // The box moves in front of the fading screen only when the fader and the front
                // parent are both set and the caller asked for it. Otherwise it goes behind when
                // that parent exists; failing that, it stays where it is.
                transform.parent = inFrontScreenTransform;
            }
            else if(behindScreenTransform != null)
            {
                transform.parent = behindScreenTransform;
            }
        }

        public void OpenDialogMessage(string title, string message, List<DialogMessageObject> objects, bool cancelable = false, Action<List<object>> onOk = null, Action onCancel = null, string customOk = null, string customCancel = null, bool onTopOfFader = false)
        {
            // The base overload runs first and nulls dialogObjects and onOkObjects, so both are
            // assigned only afterwards. onOk is passed as null, so only the list callback fires.
            OpenDialogMessage(title, message, cancelable, null, onCancel, customOk, customCancel, onTopOfFader);
            dialogObjects = new List<Component>();

            foreach (var dialogObject in objects)
            {
                CreateObject(dialogObject);
            }

            onOkObjects = onOk;
        }

        /// <summary>
        /// Adds an optional title label, then at most one control chosen by the object's runtime
        /// type, then a divider. A plain DialogMessageObject yields only a label and a divider and
        /// contributes no value.
        /// </summary>
        private void CreateObject(DialogMessageObject dialogObject)
        {
            if (!string.IsNullOrEmpty(dialogObject.title))
            {
                Instantiate(labelPrefab, objectContainer).GetComponent<TMP_Text>().text = dialogObject.title;
            }

            if (dialogObject is DialogMessageSliderObject sliderObject)
            {
                var slider = Instantiate(sliderPrefab, objectContainer).GetComponent<Slider>();
                dialogObjects.Add(slider);
                slider.minValue = sliderObject.min;
                slider.maxValue = sliderObject.max;
                slider.value = sliderObject.value;
                slider.wholeNumbers = sliderObject.isInt;
            }
            else if (dialogObject is DialogMessageToggleObject toggleObject)
            {
                var toggle = Instantiate(togglePrefab, objectContainer).GetComponent<Toggle>();
                dialogObjects.Add(toggle);
                toggle.isOn = toggleObject.value;
            }
            else if (dialogObject is DialogMessageTextInputObject textInputObject)
            {
                var inputField = Instantiate(textInputPrefab, objectContainer).GetComponent<TMP_InputField>();
                dialogObjects.Add(inputField);
                inputField.text = textInputObject.value;
                // Zero or a negative value leaves the prefab's own limit in place.
                if (textInputObject.characterLimit > 0)
                {
                    inputField.characterLimit = textInputObject.characterLimit;
                }

                // Validation runs once on the initial value and again on every edit. With several
                // validated inputs, the OK button follows whichever input reported last.
                if (textInputObject.Validate != null)
                {
                    inputField.onValueChanged.AddListener(s =>
                    {
                        UpdateValidation(textInputObject.Validate(s));
                    });

                    UpdateValidation(textInputObject.Validate(textInputObject.value));
                }
            }
            else if (dialogObject is DialogMessageDropdownObject dropDownObject)
            {
                var dropdown = Instantiate(dropdownPrefab, objectContainer).GetComponent<TMP_Dropdown>();
                dialogObjects.Add(dropdown);
                // Options are assigned before the value so the index refers to the new list.
                dropdown.options = dropDownObject.options;
                dropdown.value = dropDownObject.value;
            }

            Instantiate(dividerPrefab, objectContainer);
        }

        /// <summary>
        /// Resets the pause only if this box set it. No callback is called here, so
        /// CloseCurrentDialog closes the box without invoking either callback.
        /// </summary>
        public void CloseDialog(bool success)
        {
            isOpen = false;

            if (pausedGame && GarratoGame.instance != null)
            {
                GarratoGame.instance.PauseGame(false, true);
            }

            gameObject.SetActive(false);
            SoundManager.PlayAudio(success ? onCloseSuccessSounds : onCloseCancelSounds, MixerGroup.ui);
        }

        /// <summary>
        /// Closes first, then calls onOk, which is null for control dialogs. It then collects one
        /// value per control: a float for a slider, a bool for a toggle, a string for an input and
        /// an int index for a dropdown. A slider followed by a toggle yields [0.5f, true].
        /// </summary>
        public void OnOkButtonClick()
        {
            CloseDialog(true);
            onOk?.Invoke();

            if (dialogObjects != null)
            {
                var objects = new List<object>();
                foreach (var dialogObject in dialogObjects)
                {
                    if (dialogObject is Slider slider)
                    {
                        objects.Add(slider.value);
                    }
                    else if (dialogObject is Toggle toggle)
                    {
                        objects.Add(toggle.isOn);
                    }
                    else if (dialogObject is TMP_InputField tmpInputField)
                    {
                        objects.Add(tmpInputField.text);
                    }
                    else if (dialogObject is TMP_Dropdown tmpDropdown)
                    {
                        objects.Add(tmpDropdown.value);
                    }
                }

                onOkObjects?.Invoke(objects);
            }
        }

        public void OnCancelButtonClick()
        {
            CloseDialog(false);
            onCancel?.Invoke();
        }

        private void UpdateValidation(bool valid)
        {
            okButton.interactable = valid;
        }

        /// <summary>
        /// Clears the static flag so it does not stay set when the box is destroyed while open.
        /// </summary>
        private void OnDestroy()
        {
            isOpen = false;
        }

        #region TYPES

        /// <summary>
        /// A title shown as a label above the control; the subclass type decides which control is
        /// built.
        /// </summary>
        public class DialogMessageObject
        {
            public string title;
        }

        public class DialogMessageSliderObject : DialogMessageObject
        {
            public float min;
            public float max;
            public float value;
            public bool isInt;
        }

        public class DialogMessageToggleObject : DialogMessageObject
        {
            public bool value;
        }

        /// <summary>
        /// Validate, if set, returns whether the current text should let OK be pressed.
        /// </summary>
        public class DialogMessageTextInputObject : DialogMessageObject
        {
            public string value;
            public int characterLimit;
            public Func<string, bool> Validate;
        }

        public class DialogMessageDropdownObject : DialogMessageObject
        {
            public int value;
            public List<TMP_Dropdown.OptionData> options;
        }

        public enum DialogMessageObjectType
        {
            Slider,
            Toggle
        }

        #endregion
    }
}
