/*
 * Builds a remote client player controller that stands in for the local player. CreateFake puts it
 * on a new GameObject, initializes it, then registers it as the FungiLocalInputController
 * instance. It uses the shared no-fog instance rather than its own fog.
 */
using Network;
using UnityEngine;
using UnityEngine.Networking;

public class FungiFakeLocalInputController : RemoteClientPlayerController
{
    public static FungiFakeLocalInputController CreateFake(string playerName, Color color, 
		NetworkClientSession session, int key, NetworkConnection networkConnection)
    {
	    var go = new GameObject("FAKE RemoteClient + LocalInput Controller");
	    var local = go.AddComponent<FungiFakeLocalInputController>();

        local.InitNew(playerName, color, session, key);

	    FungiLocalInputController.localInputControllerIsPresent = true;

	    FungiLocalInputController.Instance = local;

	    return local;
    }

    public override void InitNew(string playerName, Color color, Session session, int key)
    {
	    base.InitNew(playerName, color, session, key);
    }

    // the fake local input controller is only a remote proxy
    protected override void CreateFogAndBlobPool()
    {
	    Fog = global::Fog.StaticNoFog;
    }
}
