/*
 * Session-level callbacks: remote controllers added and removed, chat, JSON data, a pending
 * migration, and hall-of-fame eligibility and entry messages.
 */
using UnityEngine;
using static Network.Bidirectional;
using static Network.Commands;

namespace Network {
    public interface ISessionEvents {
        void OnNewRemoteController(NewRemoteControllerMsg msg);
        void OnRemovedRemoteController(RemovedRemoteControllerMsg msg);
        void OnChatMessage(ChatMessage msg);
        void OnJSONDataMessage(JSONData msg);
        void OnWillMigrateMessage(WillMigrateMessage msg);
        void OnEligableHof(EligableForHallOfFameMessage msg);
        void OnEnterHof(EnteredHallOfFameMessage msg);
    }
}
