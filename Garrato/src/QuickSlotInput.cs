/*
 * Shows the quick slot list while the favorite menu key is held and hides it on release.
 */
using UnityEngine;
using Garrato.Item;
using Garrato.UI;
using Garrato.Utility;
using Garrato;


/// <summary>
/// 'Enable' Inputs from the Player Character
/// </summary>
public class QuickSlotInput : MonoBehaviour
{
    private QuickSlotController QuickSlotController =>
        PlayerCharacter.instance.QuickSlotController;

    public QuickSlotListUI quickSlotListUI;

    private void Update ()
    {
        if (InputManager.GetKeyDown ("favoriteMenu"))
            OpenList ();
        if (InputManager.GetKeyUp ("favoriteMenu"))
            CloseList ();
    }

    void OpenList ()
    {
        quickSlotListUI.gameObject.SetActive (true);
    }

    void CloseList ()
    {
        // Selection runs before hiding, while the list is still active.
        quickSlotListUI.SelectIfPossible ();
        quickSlotListUI.gameObject.SetActive (false);
    }
}
