using UnityEngine;
using UnityEngine.Networking;

namespace Network {
    /// <summary>
    /// Client session whose own controller is a FungiFakeLocalInputController (a remote proxy without fog).
    /// </summary>
    public class FungiFakeClientSession : NetworkClientSession {
        protected override RemoteClientPlayerController CreateMyController(string playerName, Color controllerColor, int myControllerKey, NetworkConnection conn) {
            return FungiFakeLocalInputController.CreateFake(playerName, controllerColor, this, myControllerKey, conn);
        }
    }
}
