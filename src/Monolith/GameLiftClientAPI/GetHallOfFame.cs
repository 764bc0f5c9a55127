/*
 * Hall-of-fame fetch that is posted as a client request but goes to its own endpoint. The URL
 * override replaces the shared client URL and keeps the empty API key. Send sets the function name
 * to "get" before posting.
 */
using System;

namespace Monolith.GameLiftClientAPI
{
    #region Get Hall of Fame
    [System.Serializable]
    public class GetHallOfFame : ClientMonolithRequest<HallOfFameResponse>
    {
        /// <summary>
        /// Initialized here, unlike PlayRequest.Params, so it is non-null from construction.
        /// </summary>
        public GetHallOfFameParams Params = new GetHallOfFameParams();

        [Serializable]
        public class GetHallOfFameParams
        {
            public string Protocol;
        }

        public override void Send(Action<string> errorCallback, Action<HallOfFameResponse> response)
        {
            Function = "get";
            base.Send(errorCallback, response);
        }

        protected override string URL
        {
            get
            {
                if (!GameOptions.DEVELOPMENT_BUILD)
                {
                    return "https://api.game.example/prod/halloffameget";
                }
                else
                {
                    return "https://api.game.example/dev/halloffameget";
                }
            }
        }
    }

    #endregion
}
