/*
 * A named asset holding one GraphicSettings preset.
 */
using UnityEngine;

namespace Garrato
{
    public class GraphicSettingsLevel : ScriptableObject
    {
        public string settingName;
        public GraphicSettings graphicSettings;
    }
}
