/*
 * Lists save files for loading. Each open clears the list and adds one SaveFileUI per save head
 * that is not a backup; its button loads that file, optionally behind the loading screen.
 */
using Garrato.UI;
using Garrato.Utility;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
public class LoadGameUILayer : LayerUI
{
    [Header("References")]
    public GameObject saveList;
    [Header("Prefabs")]
    public GameObject SaveFileUIPrefab;

    public bool showLoadingScreen;

    public override void OnOpen()
    {
        base.OnOpen();
        List<SaveHead> saveHeads = GlobalSaveManager.Instance.ReadAllSaveHeads();

        // Destroy is deferred to the end of the frame, so the children stay in place while this
        // loop indexes them.
        for (int i = 0; i < saveList.transform.childCount; i++)
        {
            Destroy(saveList.transform.GetChild(i).gameObject);
        }

        foreach (SaveHead head in saveHeads)
        {
            if (!GlobalSaveManager.Instance.IsBackup(head.fileName))
            {
                SaveFileUI saveInstance = Instantiate(SaveFileUIPrefab, saveList.transform).GetComponent<SaveFileUI>();
                saveInstance.Init(head, () => { OnLoadButtonPress(head); });
            }
        }
    }

    public void OnLoadButtonPress(SaveHead head)
    {
        // The game will manage the loading
        if (showLoadingScreen)
        {
            // With the loading screen enabled, the load is passed as a callback to
            // OnSwitchFromMenu instead of running immediately.
            LoadScreenUI.instance.OnSwitchFromMenu(() => { GlobalSaveManager.Instance.LoadGame(head.fileName); });
        }
        else
        {
            GlobalSaveManager.Instance.LoadGame(head.fileName);
        }
    }

    public override PauseType PausesGame()
    {
        return PauseType.Pause;
    }
}
}
