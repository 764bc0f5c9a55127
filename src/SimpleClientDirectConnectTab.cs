/*
 * Draws an immediate-mode form for address, port, player session ID and recover controller key.
 * The values live in fields so they survive from one GUI pass to the next. When Connect is
 * clicked, a snapshot of them goes to the callback.
 */
using UnityEngine;
using UnityEngine.Events;

public class SimpleClientDirectConnectTab
{
    public class SimpleClientDirectConnectResult
    {
        public string Address;
        public int Port;
        public string PlayerSessionID;
        public int RecoverControllerKey;
    }

    string address = "127.0.0.1";
    string playerSessionID = "";
    int port = 7777;
    int recoverControllerKey = -1;

    public void Init() { }
    
    public void DoDirectConnectTab(UnityAction<SimpleClientDirectConnectResult> result)
    {
        GUILayout.Label("Address:");
        address = GUILayout.TextField(address);
        GUILayout.Label("Port:");
        // int.TryParse writes 0 when the text doesn't parse, so typing a letter into the port
        // field resets the port to 0 rather than keeping the last good value.
        int.TryParse(GUILayout.TextField(port.ToString()), out port);
        GUILayout.Label("PlayerSessionID (Gamelift debug):");
        playerSessionID = GUILayout.TextField(playerSessionID);
        GUILayout.Label("Recover controller key:");
        int.TryParse(GUILayout.TextField(recoverControllerKey.ToString()), out recoverControllerKey);
        GUILayout.FlexibleSpace();
        // GUILayout.Button is true only on the GUI pass that registers the click, so the callback
        // fires once per click.
        if (GUILayout.Button("Connect"))
            result(new SimpleClientDirectConnectResult() { Address = address, Port = port, PlayerSessionID = playerSessionID , RecoverControllerKey = recoverControllerKey});
    }
}
