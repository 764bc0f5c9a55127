/*
 * Sends a chat message given as a string.
 */
using UnityEngine;
using static Network.Bidirectional;

namespace Network {
    public interface ICanSendChatMessages {
        void SendChatMessage (string message);
    }
}
