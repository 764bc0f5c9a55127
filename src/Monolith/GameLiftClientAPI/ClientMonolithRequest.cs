/*
 * Base for client requests that fixes where MonolithRequest.Send posts, choosing between two
 * endpoints from GameOptions.DEVELOPMENT_BUILD each time URL is read.
 */
using UnityEngine.Networking;
using UnityEngine;

namespace Monolith.GameLiftClientAPI
{
    public abstract class ClientMonolithRequest<ResponseType> : MonolithRequest<ResponseType>
    {
        protected override string URL
        {
            get
            {
                if (!GameOptions.DEVELOPMENT_BUILD)
                {
                    return "https://api.game.example/prod/mono";
                }
                else
                {
                    return "https://api.game.example/dev/mono";
                }
            }
        }

        /// <summary>
        /// Empty, so MonolithRequest.Send takes the overload that sends no x-api-key header.
        /// </summary>
        protected override string ApiKey { get { return string.Empty; } }
    }
}
