/*
 * Reconnection data: room, queue, player name, protocol, controller key and whether a Fungi was
 * alive.
 */
using UnityEngine;

namespace Network {
    public class RecoverOptions {
        public string RoomId;
        public string QueueName;
        public string Playername;
        public string Protocol;
        public int ControllerKey;
        public bool HadActiveFungi;
    }
}
