/*
 * Serializable record of a game session's identifiers, network address and port, player counts,
 * status and timestamps; it carries data only.
 */
using System;
using System.Collections.Generic;

namespace Monolith
{
    [System.Serializable]
    public class GameSession
    {
        public long CreationTime;
        public string CreatorId;
        public int CurrentPlayerSessionCount;
        public string FleetId;
        public List<KeyValuePair<string, string>> GameProperties;
        public string GameSessionData;
        public string GameSessionId;
        public string IpAddress;
        public string MatchmakerData;
        /// <summary>
        /// This upper bound sits beside CurrentPlayerSessionCount, and nothing here checks one
        /// against the other.
        /// </summary>
        public int MaximumPlayerSessionCount;
        public string Name;
        public string PlayerSessionCreationPolicy;
        public int Port;
        public string Status;
        public string StatusReason;
        public long TerminationTime;
    }
}
