/*
 * Extends the UNet simple server so data and connect errors, after the base handling runs, are
 * also logged through FungiLogger as warnings with the numeric error code.
 */
using UnityEngine.Networking;

public class NetworkServerSimple2 : NetworkServerSimple
{
    public override void OnDataError(NetworkConnection conn, byte error)
    {
        base.OnDataError(conn, error);
        FungiLogger.LogGlobalWarning("OnDataError: " + error);
    }

    public override void OnConnectError(int connectionId, byte error)
    {
        base.OnConnectError(connectionId, error);
        FungiLogger.LogGlobalWarning("OnConnectError: " + error);
    }
}
