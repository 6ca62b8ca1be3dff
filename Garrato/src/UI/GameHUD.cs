/*
 * The in-game HUD layer. Opening or showing it turns on the manager's inGameUI object, and closing
 * turns it off. It allows no escape, uses no blur and reports PauseType.Unpause.
 */
using UnityEngine;

namespace Garrato.UI
{
    public class GameHUD : LayerUI
    {
        [Header("References")]
        public SceneMarkerUI sceneMarkerUI;
        public LookatUI lookAtUI;
        public EnemyHealthbarUI enemyHealthbarUI;

        /// <summary>
        /// Manager must be a GameGUIManager; with the as cast, any other manager gives null and the
        /// next access throws.
        /// </summary>
        public override void OnOpen()
        {
            base.OnOpen();

            (Manager as GameGUIManager).inGameUI.gameObject.SetActive(true);
        }
        public override void OnClose(bool hidden)
        {
            base.OnClose(hidden);

            (Manager as GameGUIManager).inGameUI.gameObject.SetActive(false);
        }

        public override void OnShow()
        {
            base.OnShow();

            (Manager as GameGUIManager).inGameUI.gameObject.SetActive(true);
        }

        public override bool AllowEscape()
        {
            return false;
        }

        public override bool EnableBlurEffect()
        {
            return false;
        }

        public override PauseType PausesGame()
        {
            return PauseType.Unpause;
        }

    }
}
