/*
 * Writes the application version into a text field through a format string, "v{0}" by default.
 */
using Garrato.Utility;
using UnityEngine;
using TMPro;
using Garrato;

namespace Garrato.UI
{
    public class VersionTextUI : MonoBehaviour
    {
        public TMP_Text text;
        public string format = "v{0}";
        private void Start()
        {
            text.text = string.Format(format, Application.version);
        }
    }
}
