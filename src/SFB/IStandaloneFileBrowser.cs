/*
 * Native file dialog contract covering open-file, open-folder and save-file panels. Each comes in
 * a form that returns the chosen paths and an async form that hands them to a callback. Open
 * panels return arrays and can allow multiselect, while save yields one path.
 */
using UnityEngine.Events;

namespace SFB
{
    public interface IStandaloneFileBrowser
    {
        string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect);

        string[] OpenFolderPanel(string title, string directory, bool multiselect);

        string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions);

        void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, System.Action<string[]> cb);

        void OpenFolderPanelAsync(string title, string directory, bool multiselect, System.Action<string[]> cb);

        void SaveFilePanelAsync(string title, string directory, string defaultName, ExtensionFilter[] extensions, System.Action<string> cb);

    }

}
