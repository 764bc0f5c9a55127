/*
 * Base for server-side requests. The URL getter picks a production or development endpoint from
 * GameOptions.DEVELOPMENT_BUILD on each read, and the empty ApiKey makes MonolithRequest.Send take
 * the path with no key header.
 */
using Monolith.GameLiftClientAPI;
using UnityEngine;

namespace Monolith.GameLiftServerAPI
{
    public abstract class ServerMonolithRequest<ResponseType> : MonolithRequest<ResponseType>
    {
        protected override string URL
        {
            get
            {
                if (!GameOptions.DEVELOPMENT_BUILD)
                {
                    return "https://api.game.example/prod/monoserver";
                }
                else
                {
                    return "https://api.game.example/dev/gamemanager";
                }
            }
        }

        protected override string ApiKey
        {
            get
            {
                return "";
            }
        }
    }
}
