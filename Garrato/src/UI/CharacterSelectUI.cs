/*
 * Runs the character selection menu. Awake wraps each CharacterData in a SelectableCharacter and
 * shows it on the matching selectable avatar screen. OnSelect switches to an info panel filled
 * from the characters, characterBlurbs and characterIcons lists at the chosen index. Starting asks
 * for confirmation, then loads the game behind the load screen. selectedCharacter stays -1 until
 * OnSelect runs, so OnStartGameClick depends on a prior selection.
 */
using Garrato.Avatar;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
    public class CharacterSelectUI : MonoBehaviour
    {
        [Header("Character Info")]
        public List<CharacterData> characters;
        public List<string> characterBlurbs;
        public List<Sprite> characterIcons;

        [Header("References")]
        public List<CharacterAvatarScreen> selectableScreens;
        public CharacterAvatarScreen infoScreen;
        public Transform selectionTransform;
        public Transform infoTransform;
        public TMP_Text characterNameTextInfo;
        public TMP_Text characterBlurbTextInfo;
        public Image characterIconInfo;

        bool showingInfo = false;
        int selectedCharacter = -1;

        /// <summary>
        /// One instance per character is built in Awake, and the info screen reuses the same
        /// instance shown on the selection screen.
        /// </summary>
        SelectableCharacter[] characterInstances;

        private void Awake()
        {
            characterInstances = new SelectableCharacter[characters.Count];
            for (int i = 0; i < characters.Count; i++)
            {
                var character = characters[i];
                characterInstances[i] = new SelectableCharacter(character);
                // OverrideCharacter runs before Initialize here and in OnSelect, so the screen
                // initializes with the chosen character.
                selectableScreens[i].OverrideCharacter(characterInstances[i]);
                selectableScreens[i].Initialize();
            }
        }

        public void GoBack()
        {
            showingInfo = false;
            selectionTransform.gameObject.SetActive(true);
            infoTransform.gameObject.SetActive(false);
        }

        public void OnSelect(int index)
        {
            showingInfo = true;
            selectedCharacter = index;
            selectionTransform.gameObject.SetActive(false);
            infoTransform.gameObject.SetActive(true);
            infoScreen.OverrideCharacter(characterInstances[index]);
            infoScreen.Initialize();

            var selectedCharacterData = characters[selectedCharacter];

            characterNameTextInfo.text = selectedCharacterData.CharName;
            // The blurb passes through ApplyColorCodes before it is displayed.
            characterBlurbTextInfo.text = GarratoMasterData.Instance.ApplyColorCodes(characterBlurbs[selectedCharacter]);
            characterIconInfo.sprite = characterIcons[selectedCharacter];
        }
        public void OnStartGameClick()
        {
            DialogMessageUI.OpenCancelableDialogMessage("Begin Adventure", "Are you sure you want to play as " + characters[selectedCharacter].CharName + "?", PlayGame, null);
        }

        void PlayGame()
        {
            // The save flag is set before the transition, and the game starts only inside the load
            // screen's callback, using whatever selectedCharacter holds at that time.
            AutoSaver.SaveImmediately = true;
            LoadScreenUI.instance.OnSwitchFromMenu(() => {
                GarratoMaster.PlayGame(characters[selectedCharacter]);
            });
        }
    }
}
