/*
 * Handles messages from a remote client's controller: a fungi spawn returns the Fungi, spawn
 * options return RemoteSpawnOptions, and each axon, range, burst, anchor, kill or color message
 * returns a bool.
 */
using UnityEngine;
using static Network.Bidirectional;

public interface IRemoteClientControllerEvents
{
    Fungi OnSpawnFungi(SpawnFungiMsg msg);
    RemoteSpawnOptions OnSpawnOptions(SpawnOptionsMsg msg);
    bool OnInvertAxon(InvertAxonMsg msg);
    bool OnDetachAxon(DetachAxonMsg msg);
    bool OnUpgradeNodeRange(UpgradeNodeRangeMsg msg);
    bool OnBurst(BurstMsg msg);
    bool OnAnchor(AnchorMsg msg);
    bool OnKill(KillFungiMsg msg);
    bool OnChangeColor(ChangeColorMsg msg);
}
