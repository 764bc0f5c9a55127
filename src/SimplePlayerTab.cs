/*
 * Keeps a player name edited through an immediate-mode text field. Init loads the last used name
 * from GameOptions, DoSimplePlayerTab edits it each GUI pass, and GetResult saves it back and
 * returns it.
 */
using UnityEngine;
using UnityEngine.Events;

public class SimplePlayerTab
{
    public class SimplePlayerTabResult
    {
        public string PlayerName;
    }
    public string PlayerName { get; private set; }
    
    /// <summary>
    /// Saving the name is a side effect of this call, so every call persists the current text.
    /// </summary>
    public SimplePlayerTabResult GetResult()
    {
        var result = new SimplePlayerTabResult();
        result.PlayerName = this.PlayerName;
        GameOptions.NativeSetLastUsedPlayername(this.PlayerName);
        return result;
    }

    public void Init()
    {
        PlayerName = GameOptions.Native_GetLastUsedPlayername();
    }

    public void DoSimplePlayerTab()
    {
        GUILayout.Label("Player name: ");
        PlayerName = GUILayout.TextField(PlayerName);
    }
}
