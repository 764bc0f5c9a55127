/*
 * Settings bag describing a server to create: identity and access, network options, mod preset,
 * sync throttling, spawn validation flags, idle shutdown time, migration data and AI auto-fill,
 * with defaults from field initializers.
 */
using static Network.Commands;
using UnityEngine;

public class ServerCreatorArguments
{
    public string Name;
    public string AccessKey;
    public int MaxPlayers = 100;
    public string GameSessionId;
    public string Protocol;

    public NetworkOptions NetworkOptions = new NetworkOptions();

    public ModPreset ModPreset = new ModPreset();
    

    public int SyncThrottle = 5;

    /// <summary>
    /// Of the spawn validation flags, only the intersect check is on by default.
    /// </summary>
    public bool SpawnValidateIntersect = true;
    public bool SpawnValidateTerrain;
    public bool SpawnValidateMinDistance;
    public bool SpawnValidateBlob;
    public bool SpawnValidateCoreIntersect;

    public float CloseWhenEmptySeconds = 600;

    public bool AFK = true;

    public bool GenerateNewTerrain = true;

    public string MigrateId; // id of old server
    public byte[] MigrationData;

    /// <summary>
    /// Any non-empty MigrateId makes this a migration server; MigrationData plays no part in the
    /// test.
    /// </summary>
    public bool IsMigrationServer { get { return !string.IsNullOrEmpty(MigrateId); } }

    public string QueueName;
    public string RoomId; // room id

    public bool AutoFillAI;
    public int AutoFillPlayerTarget;
    public float AutoFillLevel01 = 0.15f;
}
