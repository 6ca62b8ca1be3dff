/*
 * A button handler that closes whichever layer the game UI reports as current.
 */
using UnityEngine;

namespace Garrato.UI
{
    public class CloseCurrentMenu : MonoBehaviour
    {
        public void ButtonCloseCurrentMenu()
        {
            GarratoGame.instance.gameUI.CloseLayer(GarratoGame.instance.gameUI.CurrentLayer);
        }
    }
}
