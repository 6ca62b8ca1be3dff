/*
 * Info panel spawned for a selected demo character. DemoMenuCamera calls SetPreset right after
 * instantiating it, which fills the texts and attribute widgets from the preset and applies its
 * sneak and auto-attack options. ButtonBack hands control back to the camera and undoes crouching.
 * ButtonSelect builds a copy of the character's data with the preset's attributes and starts the
 * game with it.
 */
using Garrato.UI;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.Demo
{
    public class DemoMenuCharacterUI : MonoBehaviour
    {
        public TMP_Text nameText;
        public TMP_Text titleText;
        public TMP_Text loreText;
        public Image characterIconInfo;

        public float delayOnClick;
        public float aimTime;

        public AttributeVisualPrefabUI strengthAttrButton;
        public AttributeVisualPrefabUI agilityAttrButton;
        public AttributeVisualPrefabUI enduranceAttrButton;
        public AttributeVisualPrefabUI intelligenceAttrButton;
        public AttributeVisualPrefabUI charismaAttrButton;

        DemoMenuCamera demoCamera;
        CharacterData characterData;
        CharacterBase character;
        DemoPlayerPreset preset;

        public void SetPreset(DemoPlayerPreset preset, CharacterBase character, DemoMenuCamera demoCamera)
        {
            // The data comes from the character in the scene, not from preset.characterData.
            characterData = character.characterData;
            this.preset = preset;
            this.character = character;
            this.demoCamera = demoCamera;

            nameText.text = preset.characterName;
            titleText.text = preset.title;
            loreText.text = GarratoMasterData.Instance.ApplyColorCodes(preset.infoText);

            characterIconInfo.sprite = preset.icon;

            if (preset.sneak)
            {
                character.EnableCrouching();
            }

            if (preset.autoAttack)
            {
                StartCoroutine(Attack(aimTime));
            }

            strengthAttrButton.Init(new((float)(preset.strengthAttr), CoreStats.strength, -1f), null);
            agilityAttrButton.Init(new((float)(preset.agilityAttr), CoreStats.agility, -1f), null);
            enduranceAttrButton.Init(new((float)(preset.enduranceAttr), CoreStats.endurance, -1f), null);
            intelligenceAttrButton.Init(new((float)(preset.intelligenceAttr), CoreStats.intelligence, -1f), null);
            charismaAttrButton.Init(new((float)(preset.charismaAttr), CoreStats.charisma, -1f), null);
        }

        /// <summary>
        /// Waits attackDelay seconds, then auto-attacks. The cast relies on the character being a
        /// NonPlayerCharacter, which holds because DemoMenuCamera only selects those.
        /// </summary>
        IEnumerator Attack(float aimTime)
        {
            yield return new WaitForSeconds(preset.attackDelay);
            ((NonPlayerCharacter)character).AutoAttack(aimTime);
        }

        /// <summary>
        /// Attacks first, then waits delayOnClick seconds before starting the game, so the attack
        /// plays out on screen.
        /// </summary>
        IEnumerator AttackThenPlay(float aimTime, CharacterData playData)
        {
            ((NonPlayerCharacter)character).AutoAttack(aimTime);
            yield return new WaitForSeconds(delayOnClick);
            Debug.Log(playData.name);
            GarratoMaster.PlayGame(playData);
        }

        public void ButtonBack()
        {
            demoCamera.GoBack();

            if (preset.sneak)
            {
                character.DisableCrouching();
            }
        }

        public void ButtonSelect()
        {
            // Copy character data
            CharacterData userCharData = Instantiate(characterData);

            var attributeData = userCharData.startingAttributes.Get();
            attributeData.strength = preset.strengthAttr;
            attributeData.intelligence = preset.intelligenceAttr;
            attributeData.endurance = preset.enduranceAttr;
            attributeData.agility = preset.agilityAttr;
            attributeData.charisma = preset.charismaAttr;

            // The edited attributes are written back through Set after changing the value returned
            // by Get.
            userCharData.startingAttributes.Set(attributeData);

            // A delay of exactly zero starts the game at once, without the attack.
            if (delayOnClick == 0)
                GarratoMaster.PlayGame(userCharData);
            else
                StartCoroutine(AttackThenPlay(aimTime, userCharData));
        }
    }
}
