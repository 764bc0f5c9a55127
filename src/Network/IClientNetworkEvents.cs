/*
 * Client-side network lifecycle callbacks using UnityEngine.Networking types: connect, disconnect,
 * errors with an integer code, not-ready, client start and stop, and scene changes.
 */
using UnityEngine;
using UnityEngine.Networking;

using static Network.Bidirectional;

namespace Network {
    public interface IClientNetworkEvents {
        void OnClientConnect(NetworkConnection conn);
        void OnClientDisconnect(NetworkConnection conn);
        void OnClientError(NetworkConnection conn, int errorCode);
        void OnClientNotReady(NetworkConnection conn);
        void OnStartClient(NetworkClient client);
        void OnStopClient();
        void OnClientSceneChanged(NetworkConnection conn);
    }
}
