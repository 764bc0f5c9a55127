/*
 * An empty NetworkConnection subclass that adds no behaviour of its own.
 */
using UnityEngine.Networking;

public class StressClientNetworkConnection : NetworkConnection
{

}
