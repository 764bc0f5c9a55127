/*
 * Caches one hall-of-fame response and hands it to callers. A new fetch happens when nothing is
 * cached, when the protocol differs from the last call, or after MarkRefresh flags the cache
 * stale. GetHOF chooses between the cache and a fetch. GetInitialHallOfFame sends the request and,
 * on success, stores the result only while its protocol is still the current one. All state is
 * static, so every caller shares one cache.
 */
using System;

/// <summary>
/// Provides server information for records
/// </summary>
public class ClientHofProvider
{
    private static HallOfFameResponse CurrentHallOfFame;

    private static bool needsRefresh;

    private static string prevProtocol;

    public static void GetHOF(string protocol, System.Action<HallOfFameResponse> callback)
    {
        // On the first call prevProtocol is null, so any non-null protocol forces a fetch.
        if (protocol != prevProtocol)
        {
            needsRefresh = true;
            prevProtocol = protocol;
        }

        if (CurrentHallOfFame == null || needsRefresh)
        {
            GetInitialHallOfFame(protocol, callback);
        }
        else
        {
            if (CurrentHallOfFame != null)
            {
                callback?.Invoke(CurrentHallOfFame);
            }
            else
            {
                GetInitialHallOfFame(protocol, callback);
            }
        }
    }

    public static void MarkRefresh()
    {
        needsRefresh = true;
    }

    private static void GetInitialHallOfFame(string protocol, Action<HallOfFameResponse> callback)
    {
        Monolith.GameLiftClientAPI.GetHallOfFame request = new Monolith.GameLiftClientAPI.GetHallOfFame
        {
            Params = new Monolith.GameLiftClientAPI.GetHallOfFame.GetHallOfFameParams
            {
                Protocol = protocol
            }
        };

        request.Send(
            
            errMessage =>
            {
                // On failure only a warning is logged: the callback is not invoked and the cache
                // flags stay as they were, so a stale or empty cache makes the next GetHOF fetch
                // again.
                FungiLogger.LogGlobalWarning("Error when retreiving hall of fame data: " + errMessage);
            },

            response =>
            {
                // The cache is updated before the callback so that reentrant GetHOF calls see
                // fresh data; a late answer for a protocol switched away from leaves it alone.
                if (protocol == prevProtocol)
                {
                    CurrentHallOfFame = response;
                    needsRefresh = false;
                }
                callback?.Invoke(response);
            }

            );
    }




}
