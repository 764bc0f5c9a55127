/*
 * Serializable bundle of session settings: server address and port, player identity and access
 * key, migration and recovery flags with their controller keys, input mode and network options.
 */
using System;
using UnityEngine.Networking;

[Serializable]
public class GameSessionWrapperArguments  
{
    public string ip;
    public int port;

    public bool UsePolishedUI = true;

    public string initialPreferredPlayerName = null;

    public string PlayerSessionId = null;

    public string AccessKey = null;

    public bool Migrated = false;
    public int MigrateControllerKey;

    public bool UseTouchInput = false;

    public bool Recover = false;
    public int RecoverControllerKey;

    public SerializableNetworkOptions NetworkOptions = null;
}
