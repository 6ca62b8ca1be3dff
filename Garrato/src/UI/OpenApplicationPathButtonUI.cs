/*
 * Opens the system file browser at the persistent data folder with the serialized path appended,
 * adding no separator.
 */
using UnityEngine;
using Garrato.Utilities;

namespace Garrato.UI {
    public class OpenApplicationPathButtonUI : MonoBehaviour {
        [SerializeField] private string path;
        
        public void OpenFolder() {
            OpenFolderUtility.OpenInFileBrowser(Application.persistentDataPath + path);
        }
    }
}
