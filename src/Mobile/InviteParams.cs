/*
 * Holds one pending invite as static state (who invited, the queue and the room id), filled from
 * key/value pairs and cleared by Consume. Set stores an invite only when all three keys are
 * present, and any missing key clears the stored invite instead. After storing, it either hands
 * the invite to the open main menu or leaves the current session, unless that session is already
 * in the invited room.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Mobile {

    public class InviteParams {
        /// <summary>
        /// Set, Test and Consume always assign all three properties together, so RoomId alone
        /// stands for the whole invite.
        /// </summary>
        public static bool HasInvite { get { return RoomId != null; } }
        public static string Playername { get; private set; } // who invited
        public static string QueueName { get; private set; } // where
        public static string RoomId { get; private set; }

        public static void Set(Dictionary<string, string> pairs) {
            foreach (var pair in pairs) {
                Debug.Log("Set pair: " + pair.Key + ":" + pair.Value);
            }

            // The three keys are all required, and a missing one wipes any earlier invite rather
            // than keeping it; for example, pairs holding only Playername and RoomId leave
            // HasInvite false.
            if(!pairs.TryGetValue("Playername", out var playername)) {
                Consume();
                return;
            }
            if(!pairs.TryGetValue("QueueName", out var queueName)) {
                Consume();
                return;
            }
            if(!pairs.TryGetValue("RoomId", out var roomId)) {
                Consume();
                return;
            }
            // Nothing is written until all three lookups succeed, so a partial invite is never
            // stored.
            Playername = playername;
            QueueName = queueName;
            RoomId = roomId;
            UpdateIfAlreadyOpen();
        }

        /// <summary>
        /// Same rules as the string overload; each value is turned into text with ToString before
        /// it is stored.
        /// </summary>
        public static void Set(Dictionary<string, object> pairs) {
            foreach (var pair in pairs) {
                Debug.Log("Set pair: " + pair.Key + ":" + pair.Value);
            }

            if(!pairs.TryGetValue("Playername", out var playername)) {
                Consume();
                return;
            }
            if(!pairs.TryGetValue("QueueName", out var queueName)) {
                Consume();
                return;
            }
            if(!pairs.TryGetValue("RoomId", out var roomId)) {
                Consume();
                return;
            }
            Playername = playername.ToString();
            QueueName = queueName.ToString();
            RoomId = roomId.ToString();
            UpdateIfAlreadyOpen();
        }

        public static void Test() {
            QueueName = "dev";
            RoomId = "bs";
            Playername = "testplayerrrrrrrrrr";
        }

        /// <summary>
        /// Clears the invite, which makes HasInvite false.
        /// </summary>
        public static void Consume() {
            Playername = null;
            QueueName = null;
            RoomId = null;
        }

        /// <summary>
        /// With the main menu open, the menu picks up the invite itself; otherwise the client
        /// leaves its session, unless that session's room id already equals the new RoomId.
        /// </summary>
        private static void UpdateIfAlreadyOpen() {
            if(Flow.MainMenu.IsOpen) {
                Flow.MainMenu.Instance.SetInvite();
            } else {
                if(MobileClient.Instance.CurrentInSessionRoomId == RoomId) {
                    Debug.Log("Already in Session with roomid");
                    return;
                }
                MobileClient.Instance.LeaveSession();
            }
        }

    }

}
