/*
 * Base request object. Subclasses supply URL and ApiKey and set Function, and Send posts the
 * object itself as JSON, then parses the reply into ResponseType.
 */
using System;
using UnityEngine.Networking;
using UnityEngine;

namespace Monolith
{
    [Serializable]
    public abstract class MonolithRequest<ResponseType>
    {
        public string Function = "none";

        protected abstract string URL { get; }
        protected abstract string ApiKey { get; }

        public virtual void Send(Action<string> errorCallback, Action<ResponseType> response)
        {
            // A null or empty key uses the overload that adds no x-api-key header.
            if (string.IsNullOrEmpty(ApiKey))
            {
                JSONRestAPI.Post(URL, this, errorCallback, response);
            }
            else
            {
                JSONRestAPI.Post(URL, ApiKey, this, errorCallback, response);
            }
        }

    }
}
