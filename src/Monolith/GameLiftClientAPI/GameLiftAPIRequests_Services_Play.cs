/*
 * Request types for two calls posted to the shared client endpoint. PlayRequest carries its Params
 * object and tags itself with the "play" function name, while QueuesRequest carries no parameters
 * and tags itself "queues". Both then hand off to MonolithRequest.Send, which serializes the whole
 * request and passes the parsed reply to the callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Monolith.GameLiftClientAPI
{
    #region Play

    [Serializable]
    public class PlayRequest : ClientMonolithRequest<PlayGameResponse>
    {
        public PlayGameParams Params;

        [Serializable]
        public class PlayGameParams
        {
            public string QueueName;
            public bool DevelopmentBuild;
            public string RoomId;
            public string PlayerData;
            public string PlayerId;
            public string MigrateId;
            public string Protocol = "TCP";
        }

        public override void Send(Action<string> errorCallback, Action<PlayGameResponse> response)
        {
            // Assigned before base.Send because the JSON body is built from this object's fields
            // inside that call.
            Function = "play";
            Debug.Log("Sending play request");
            base.Send(errorCallback, response);
        }
    }

    #endregion

    #region queues
    [Serializable]
    public class QueuesResponse
    {
        public List<string> QueueNames;
    }

    [Serializable]
    public class QueuesRequest : ClientMonolithRequest<QueuesResponse>
    {
        public override void Send(Action<string> errorCallback, Action<QueuesResponse> response)
        {
            Function = "queues";
            base.Send(errorCallback, response);
        }
    }
    #endregion
}
