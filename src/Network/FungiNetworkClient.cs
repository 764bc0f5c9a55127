/*
 * Wraps a Unity NetworkClient in a MonoBehaviour so that client networking lives on its own
 * GameObject. CreateClient builds the GameObject, adds this component and configures the
 * NetworkClient. It registers connect, disconnect and error handlers that forward to an
 * IClientNetworkEvents receiver, and ConnectViaBaseport then starts the connection. The handlers
 * and Monitor share the isConnected flag, so a lost connection is reported to the receiver once,
 * whether it arrives as an event or is found by polling. Destroying the object unregisters all
 * handlers and shuts the client down.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using System.Collections.Generic;

namespace Network
{
    public class FungiNetworkClient : FungiNetworkInstance
	{
        private int _basePort; // Set by ConnectViaBaseport
        public override int BasePort { get { return _basePort; } }
        /// <summary>
        /// Returns -1 until the client exists; after that it reads hostPort from the NetworkClient
        /// rather than the stored base port.
        /// </summary>
        public int TruePort { get { return client == null ? -1 : client.hostPort; } }
        public string ServerAddress { get { if (client != null) return client.serverIp; return "N/A";  } }
        public NetworkConnection Connection { get { return this.client?.connection; } }
        protected override string LogPrefix { get { return "[Client] "; } }

        private int stateSyncMaxBytesPerMessage;
        public override int StateSyncMaxBytesPerMessage { get { return stateSyncMaxBytesPerMessage; } }

        private NetworkClient client;
        private IClientNetworkEvents eventReciever;

        private bool isConnected;  // Required since we don't explicitly get disconnect events.


        /// <summary>
        /// Use this instead of adding the component directly: InitClient has to run before any
        /// member that touches client.
        /// </summary>
        public static FungiNetworkClient CreateClient(IClientNetworkEvents eventReciever, NetworkOptions networkOptions)
        {
            // Go via gameobject to be able to achieve MonoBehavior netcode
            var networkClientGameObject = new GameObject("NetworkClient");
            var fungiNetworkClient = networkClientGameObject.AddComponent<FungiNetworkClient>();
            fungiNetworkClient.InitClient(eventReciever, networkOptions);
            return fungiNetworkClient;
        }

        /// <summary>
        /// base.OnDestroy runs first, and exceptions from unregistering or shutting down are logged
        /// rather than thrown so teardown is not interrupted.
        /// </summary>
        protected override void OnDestroy()
        {
            Debug.Log("FungiNetworkClient onDestroy");
            base.OnDestroy();
            try
            {
                UnregisterAll();
                this.client.Shutdown();

            }
            catch (System.Exception e)
            {
                Debug.LogError("NetworkClient ondestroy exception: " + e);
            }
        }


        protected void InitClient(IClientNetworkEvents eventReciever, NetworkOptions networkOptions)
        {
            this.eventReciever = eventReciever;
            this.stateSyncMaxBytesPerMessage = networkOptions.StateSyncMaxBytesPerMessage;
            this.client = new NetworkClient();
            // Applies the options' connection config and allows a single connection.
            client.Configure(networkOptions.GetConfig(), 1);

            // Only these three system messages are registered here; game messages are added later
            // through RegisterHandler.
            client.RegisterHandler(MsgType.Connect, OnClientConnect);
            client.RegisterHandler(MsgType.Disconnect, OnClientDisconnect);
            client.RegisterHandler(MsgType.Error, OnClientError);
		}
        



        public void ConnectViaBaseport(string address, int port)
        {
            this._basePort = port;
            Log("Connecting to " + address + ":" + port);
            // Cleared before connecting so that Monitor stays idle until OnClientConnect sets it.
            this.isConnected = false;
            client.Connect(address, port);
            
        }

        #region Static Interface

        public override void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            client.RegisterHandler(msgType, handler);
        }

        public override void UnregisterHandler(short msgType)
        {
            client.UnregisterHandler(msgType);
        }

        public override void UnregisterAll()
        {
            try
            {
                // Keys are copied first because unregistering while enumerating the handler
                // dictionary would change the collection during the loop.
                List<short> keysCopy = new List<short>();
                foreach (short msgType in client.handlers.Keys)
                {
                    keysCopy.Add(msgType);
                }
                foreach (short msgType in keysCopy)
                {
                    client.UnregisterHandler(msgType);
                }
            } catch (System.Exception e)
            {
                Debug.LogError("Error in unregistering all handlers: " + e);
            }
            
            
        }

		/// <summary>
		/// Returns the result of NetworkClient.Send. Each failure increments
		/// successiveFailedMessageCount and any success resets it, so the count is the length of
		/// the current run of failures: three failed sends followed by one success leave it at 0.
		/// </summary>
		public bool Send(short msgType, MessageBase msg)
		{
			if (!client.Send(msgType, msg))
			{
                this.successiveFailedMessageCount++;
				return false;
			}
            this.successiveFailedMessageCount = 0;
			return true;
		}

        public void Disconnect()
        {
            try
			{
				client.Disconnect();
			}
			catch (System.Exception e)
			{
				Debug.LogWarning("Client disconnect error: " + e);
			}
        }
        #endregion


        #region Local Handlers

		protected virtual void OnClientConnect(NetworkMessage msg)
		{
			Log("Connected to server " + msg.conn.address + ", basePort: " + this.BasePort + " truePort: " + this.TruePort);
			eventReciever.OnClientConnect(msg.conn);
            // The flag is set only after the receiver has been notified, so Monitor starts
            // checking once the connect callback has returned.
            this.isConnected = true;
		}

		protected virtual void OnClientDisconnect(NetworkMessage msg)
		{
			Log("Disconnected from server");
            // Cleared before notifying, so a later Monitor call does not report the same
            // disconnect again.
            this.isConnected = false;
			eventReciever.OnClientDisconnect(msg.conn);
		}


		// client function
		protected virtual void OnClientError(NetworkMessage msg)
		{
			// The payload is read as an ErrorMessage, and only its errorCode is logged and passed
			// on.
			var errorMessage = msg.ReadMessage<ErrorMessage>();
			LogError("Error " + errorMessage.errorCode);
			eventReciever.OnClientError(msg.conn, errorMessage.errorCode);
		}
        #endregion

        // Monitor every X second from the local character controller
        // Required because we don't always get the disconnect event.
        public void Monitor()
        {
            // Does nothing unless a connection was established and has not yet been reported lost.
            if (!this.isConnected)
                return;

            try
            {
                // A missing connection, or any lastError other than Ok, counts as a disconnect;
                // the receiver gets null instead of a connection object.
                if (this.client.connection == null || this.client.connection.lastError != NetworkError.Ok)
                {
                    this.isConnected = false;
                    Log("Disconnected from server, not via event.");
                    eventReciever.OnClientDisconnect(null);
                }
            } catch(System.Exception e)
            {
                Debug.LogError("Trying to reach client yielded error, assuming disconnect: "+ e);
                // Checked again because the try may already have cleared the flag and notified the
                // receiver before throwing, which would otherwise cause a second disconnect
                // report.
                if (this.isConnected)
                {
                    this.isConnected = false;
                    Log("Disconnected from server, not via event.");
                    eventReciever.OnClientDisconnect(null);

                }
            }
        }




    }
}
