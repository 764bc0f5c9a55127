/*
 * Plain serializable shapes for client replies and player data. PlayGameResponse is the reply type
 * of PlayRequest and is filled by JsonUtility from the response text, so its field names must
 * match the JSON keys. It nests a PlayerSession. GetRegionsResponse holds a list of named regions
 * with integer offsets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Monolith.GameLiftClientAPI
{
    [Serializable]
    public class GetRegionsResponse
    {
        [Serializable]
        public class Region
        {
            public string name;
            public int offset;
        }

        public List<Region> regions;
    }

    [Serializable]
    public class PlayerDataModel
    {
        public string AccessKey;
        public string PlayerName;

        /// <summary>
        /// Prints only AccessKey and leaves PlayerName out.
        /// </summary>
        public override string ToString()
        {
            return "accessKey: " + AccessKey;
        }
    }

    [Serializable]
    public class PlayerSession
    {
        public long CreationTime;
        public string FleetId;
        public string GameSessionId;
        public string IpAddress;
        public string PlayerData;
        public string PlayerId;
        public string PlayerSessionId;
        public int Port;
        public string Status;
        public long TerminationTime;
    }

    [Serializable]
    public class PlayGameResponse
    {
        public string Status;
        public string Message;
        public bool Retry;
        public PlayerSession PlayerSession;
        public SerializableNetworkOptions NetworkOptions;
    }
}
