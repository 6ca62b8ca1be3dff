/*
 * Turns a target object on only when the game UI's current layer is the HUD and its enemy
 * healthbar reports that it is showing. Both are checked again every frame.
 */
using UnityEngine;

namespace Garrato.UI
{
    public class EnemyHealthbarDetecter : MonoBehaviour
    {
        public GameObject enableObject;

        void Update()
        {
            bool currentHUD = GarratoGame.instance.gameUI.CurrentLayer == GarratoGame.instance.gameUI.hudLayer;
            bool showingHealthbar = GarratoGame.instance.gameUI.hudLayer.enemyHealthbarUI.IsShowingHealthbar;
            enableObject.SetActive(currentHUD && showingHealthbar);
        }

    }
}
