/*
 * Opens a level-up screen for each saved level-up. A per-frame loop started in Initialize watches
 * for pending level-ups outside battle and schedules the layer to open once the HUD is the current
 * layer. Each level shows the attribute modifier for the player's skills, and Apply stays disabled
 * until every point is spent. Applying either shows the next level or closes the layer when none
 * remain.
 */
using Garrato.Questing;
using Garrato.UI;
using Garrato.Utility;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
public class LevelUpUILayer : LayerUI, IInitializeUI
{
    [SerializeField] float openDelayAfterBattle = 0;
    Coroutine openWindowCoroutine;
    Coroutine loopCoroutine;

    [SerializeField] RaltadexAudioClip soundOnStart;
    [SerializeField] RaltadexAudioClip soundOnComplete;

    [SerializeField] TMP_Text titleText;
    [SerializeField] Button applyButton; 
    [SerializeField] ModifyStats attributesModifier;

    public override void OnOpen()
    {
        base.OnOpen();

        ShowNextLevel();

    }

    /// <summary>
    /// Apply becomes clickable once the modifier reports no points left.
    /// </summary>
    void OnStatUpdate()
    {
        if (attributesModifier.currentPoints <= 0)
        {
            applyButton.interactable = true;
        }
        else { applyButton.interactable = false; }
    }
    void ShowNextLevel()
    {
        SoundManager.PlayAudio(soundOnStart, MixerGroup.ui);

        CharSkills targetSkills = PlayerCharacter.instance.Stats.skills;

        attributesModifier.Init(targetSkills, RPGBalance.Instance.skillLevelCap);

        attributesModifier.Reset();
        attributesModifier.OnOpen();
        // Removing the handler before adding it keeps it from being subscribed twice when
        // ShowNextLevel runs for several levels in a row.
        attributesModifier.OnUpdate -= OnStatUpdate;
        attributesModifier.OnUpdate += OnStatUpdate;

        // The title shows the level being reached, one above the current Level.
        titleText.text = $"Level {PlayerCharacter.instance.Stats.Level + 1}";

        // Listeners are replaced so that one click calls OnApplyClick only once.
        applyButton.onClick.RemoveAllListeners();
        applyButton.onClick.AddListener(() => OnApplyClick());

        applyButton.interactable = false;
    }

    void OnApplyClick()
    {
        attributesModifier.ApplyUpgrade();
        SoundManager.PlayAudio(soundOnComplete, MixerGroup.ui);

        PlayerCharacter.instance.Stats.SavedLevelUp();
        if (PlayerCharacter.instance.Stats.SavedLevelUps == 0)
        {
            CloseLayer();
        }
        else
        {
            ShowNextLevel();
        }
    }


    void IInitializeUI.Initialize()
    {
        loopCoroutine = CoroutineManager.RunFrameLoopCoroutine(UpdateLoop);
    }
    void IInitializeUI.Uninitialize()
    {
        if (loopCoroutine != null)
        {
            CoroutineManager.StopACoroutine(loopCoroutine);
        }
        if (openWindowCoroutine != null)
        {
            CoroutineManager.StopACoroutine(openWindowCoroutine);
            openWindowCoroutine = null;
        }
    }

    /// <summary>
    /// Schedules an open only when the layer is inactive, level-ups are pending, none is already
    /// scheduled and the player is not in battle.
    /// </summary>
    void UpdateLoop()
    {
        int currentSavedLevels = PlayerCharacter.instance.Stats.SavedLevelUps;
        bool battleMode = PlayerCharacter.instance.EnemyTracker.IsInBattleMode();

        if (!this.gameObject.activeSelf && currentSavedLevels > 0 && openWindowCoroutine == null && !battleMode)
        {
            openWindowCoroutine = CoroutineManager.RunExternalCoroutine(OpenWindowCoroutine());
        }
    }

    /// <summary>
    /// Waits the post-battle delay, then waits frame by frame until the HUD is the current layer,
    /// and opens this layer on top without resetting the stack. Clearing the handle lets UpdateLoop
    /// schedule again.
    /// </summary>
    IEnumerator OpenWindowCoroutine()
    {
        yield return new WaitForSeconds(openDelayAfterBattle);

        while (GarratoGame.instance.gameUI.CurrentLayer != GarratoGame.instance.gameUI.hudLayer)
        {
            yield return null;
        }

        GarratoGame.instance.gameUI.OpenLayer(this, resetStack: false);
        openWindowCoroutine = null;
    }


    /// <summary>
    /// Neither Escape nor the layer switch keys leave this layer; OnApplyClick closes it once no
    /// saved level-ups remain.
    /// </summary>
    public override bool AllowEscape()
    {
        return false;
    }

    public override KeyboundLayerType AllowLayerSwitchKeys()
    {
        return KeyboundLayerType.AllowNone;
    }

    public override PauseType PausesGame()
    {
        return PauseType.Pause;
    }

    public override bool EnableBlurEffect()
    {
        return true;
    }
}
}
