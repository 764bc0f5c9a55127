/*
 * Region lookup request sent to its own endpoint, which the build flag picks on each read. Its
 * Send adds nothing to the base call, so Function keeps the default "none" and the body carries
 * that value.
 */
using System;
using UnityEngine;

namespace Monolith.GameLiftClientAPI
{
    #region get regions

    [Serializable]
    public class GetRegionsRequest : ClientMonolithRequest<GetRegionsResponse>
    {
        public GetRegionsRequestParams Params;

        [Serializable]
        public class GetRegionsRequestParams
        {
            public int CompatibilityVersion = 22;
        }

        protected override string URL
        {
            get
            {
                if (!GameOptions.DEVELOPMENT_BUILD)
                {
                    return "https://api.game.example/prod/getregions";
                }
                else
                {
                    return "https://api.game.example/dev/getregions";
                }
            }
        }

        /// <summary>
        /// Passes straight through and, unlike the other client requests, sets no Function.
        /// </summary>
        public override void Send(Action<string> errorCallback, Action<GetRegionsResponse> response)
        {
            base.Send(errorCallback, response);
        }
    }

    #endregion
}
