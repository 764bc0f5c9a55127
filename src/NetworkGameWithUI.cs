/*
 * Runs a connect-and-play loop for a direct client connection. Start opens the network dialog
 * unless the app is quitting or another dialog is open. Picking a direct client builds the
 * connection arguments, sets up client pools, shows a cancellable connecting dialog and starts
 * connecting. The connect callback either shows an error dialog whose OK restarts the loop, or
 * keeps the session, optionally attaches audio, and calls Start again when that session is
 * destroyed. Cancelling destroys the pending session and also restarts.
 */
using Audio;
using UI;
using UnityEngine;
using UnityEngine.Events;

public class NetworkGameWithUI : MonoBehaviour
{
    private bool isQuitting = false;
    protected Network.NetworkClientSession clientSession;

    protected SimpleDialog clientDialog;
    protected SimpleDialog serverDialog;
    protected SimpleDialog errorDialog;

    protected static readonly string[] cancelButton = { "Cancel " };
    protected static readonly string[] okButton = { "OK " };

    private AudioHook audioHook;

    private SimpleNetworkDialog window;
    private bool clientIsJoiningMatch;

    protected void Start()
    {
        // Start is re-entered from the session teardown, the error dialog and cancel. These guards
        // stop a second dialog from opening on top of one that is still shown.
        if (isQuitting) return;
        if (clientDialog != null) return;
        if (errorDialog != null) return;
        if (serverDialog != null) return;

        OnWindow();
    }

    protected void OpenClientCancelDialog(string body, string title, UnityAction onCancel)
    {
        // The pressed button index is ignored, so any button on the dialog triggers the cancel
        // action.
        clientDialog = SimpleDialog.Create(title, body, cancelButton, (i) => onCancel());
    }
    protected void OpenServerCancelDialog(string body, string title, UnityAction onCancel)
    {
        serverDialog = SimpleDialog.Create(title, body, cancelButton, (i) => onCancel());
    }

    protected virtual void clientCallback(Network.NetworkClientSession.NetworkClientSessionConnectResult result)
    {
        // The connecting dialog is closed before the result is checked, on both the error and
        // success paths.
        clientDialog?.Dispose();
        clientDialog = null;

        if (result.HasError)
        {
            errorDialogAndRestart(result.ErrorString);
            return;
        }

        clientSession = result.ClientSession;

        if (GameOptions.Sound)
            audioHook = AudioHook.Attach(clientSession.Controllers[clientSession.MyControllerKey] as FungiLocalInputController, clientSession);

        clientSession.WillDestroy += (Session session) =>
        {
            clientSession = null;
            // Without this check, destroying the session during application quit would reopen the
            // network dialog.
            if (!isQuitting)  
                Start();
        };
    }


    private void OnApplicationQuit()
    {
        isQuitting = true;
    }


    private void errorDialogAndRestart(string errorMessage)
    {
        Debug.Log("ERROR WINDOW");
        errorDialog = SimpleDialog.Create("Error!", errorMessage, okButton, (i) =>
        {
            // The field must be cleared before Start, otherwise the errorDialog guard in Start
            // would return at once.
            errorDialog = null;
            Start();
        });
    }


    protected void OnWindow()
    {
        SimpleNetworkDialog.Open( (SimpleNetworkDialog.SimpleNetworkDialogResult result) =>
        {
            window = result.Window;

            if (result.Action == SimpleNetworkDialog.SimpleNetworkDialogResult.NetworkTypes.None)
                return;

            // Only DirectClient is handled; any other action leaves the dialog open and does
            // nothing.
            switch (result.Action)
            {
                case SimpleNetworkDialog.SimpleNetworkDialogResult.NetworkTypes.DirectClient:
                    result.Window.Dispose();
                    GameSessionWrapperArguments args = new GameSessionWrapperArguments
                    {
                        ip = result.directClientResult.Address,
                        port = result.directClientResult.Port,
                        initialPreferredPlayerName = result.playerResult.PlayerName,
                        PlayerSessionId = result.directClientResult.PlayerSessionID,
                        UsePolishedUI = false,
                        AccessKey = "nonline", // for external connections, must match password here
                        Recover = (result.directClientResult.RecoverControllerKey > -1),
                        RecoverControllerKey = result.directClientResult.RecoverControllerKey,
                        NetworkOptions = null
                    };

                    Pool.Pools.InitClientPools();
                    OpenClientCancelDialog($"Connecting to {result.directClientResult.Address}:{result.directClientResult.Port}", "Direct connect", onStartClientCancel);
                    // The session is stored immediately, so a cancel arriving before the callback
                    // can still destroy it.
                    clientSession = Network.NetworkClientSession.CreateAndConnect(args, clientCallback);
                    break;
            }
        }
        );
    }

    protected virtual void onStartClientCancel()
    {
        // Canceling client network
        clientIsJoiningMatch = false;
        if (clientSession != null)
            Destroy(clientSession.gameObject);

        clientSession = null;
        // Clearing the dialog reference lets the guards in Start pass, so the network dialog opens
        // again.
        clientDialog = null;
        Start();
        
    }


    private void CreateTerrain(SimpleServerTab.SimpleServerTabResult serverResult, UnityAction<TerrainData> terrain)
    {
        // Passes the server's max players and per-player terrain area to the generator and
        // forwards the generated data to the callback.
        TerrainGeneratorWrapper.WithUI(serverResult.Arguments.MaxPlayers, serverResult.Arguments.ModPreset.Terrain.AreaPerPlayer, true, (data) => terrain.Invoke(data));
    }
}
