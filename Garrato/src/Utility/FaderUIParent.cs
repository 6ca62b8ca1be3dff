/*
 * When this parent is enabled, reactivates each registered FaderUI that still has a fade sequence
 * queued, so that fader's OnEnable can start it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Utility
{
    public class FaderUIParent : MonoBehaviour
    {
        public List<FaderUI> registeredFaders = new List<FaderUI>();

        public void OnEnable()
        {
            foreach (var fader in registeredFaders)
            {
                if (fader.isWaiting)
                {
                    fader.gameObject.SetActive(true);
                }
            }
        }
    }
}
