using UnityEngine;

/// <summary>
/// Represents a manually defined range that the player can choose to spawn anywhere in.
/// Meant to be a drop-in replacement of <see cref="SpawnRange2"/> for the client.
/// </summary>
public class ManualSpawnRange2 : SpawnRange2
{
    public static ManualSpawnRange2 CreateManual(Session session)
    {
        GameObject obj = new GameObject("SpawnRange2");
        ManualSpawnRange2 spawnRange = obj.AddComponent<ManualSpawnRange2>();
        // A null first argument goes to Init, and only the session is passed on.
        spawnRange.Init(null, session);
        return spawnRange;
    }
}
