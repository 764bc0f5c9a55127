/*
 * Connects a client to a game server and drives a handshake state machine: connect, compatibility
 * check, mods, boundary, state sync, controller claim, then Ready. Each step registers the handler
 * for the reply before sending its request. Each reply checks that ClientState still holds the
 * step's waiting state, and otherwise moves to Error. The single readyResumeCallback given to Init
 * receives the final true or false, and CreateAndConnect turns it into a result object. Timeouts,
 * disconnects, errors and queue failures set the static LastDisconnectReason and destroy the
 * GameObject, and OnDestroy then disconnects, restores the fixed step and clears CurrentSession.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace Network {
    public class NetworkClientSession : NetworkSession, IClientNetworkEvents, ISessionEvents
    {
        /// <summary>
        /// Set on an application pause and cleared by FinalizeSession, or by FixedUpdate once more
        /// than 120 real seconds have passed since that pause. CreateAndConnect reads it to pick
        /// the "gone too long" message when a recovery fails.
        /// </summary>
        private static bool aSessionDidPauseAfterInit = false;

        /// <summary>
        /// Holds either a connected session, with HasError false, or an error message with a null
        /// session. Each constructor produces one of those two shapes.
        /// </summary>
        public class NetworkClientSessionConnectResult
        {
            public bool HasError { get; protected set; }
            public string ErrorString { get; protected set; }
            public NetworkClientSession ClientSession { get; protected set; }

            public NetworkClientSessionConnectResult(NetworkClientSession session)
            {
                this.HasError = false;
                this.ErrorString = string.Empty;
                this.ClientSession = session;
            }

            public NetworkClientSessionConnectResult(string errorMessage)
            {
                this.HasError = true;
                this.ErrorString = errorMessage;
                this.ClientSession = null;
            }
        }

        /// <summary>
        /// During the handshake the states advance in declared order from Connecting to Ready.
        /// Ready, Error, Disconnected and DestroyedOrDisconnected end the connection timeout loop.
        /// </summary>
        public enum SessionState
        {
            Disconnected,
            Connecting,
            Connected,
            WaitingForCompatibility,
            WaitingForMods,
            WaitingForBoundary,
            WaitingForSync,
            WaitingForMyController,
            Ready,
            Error,
            DestroyedOrDisconnected
        }

        // track ongoing migration, then set this action to trigger the callback in TryRecoverSessionInBackground
        public System.Action<Network.ClientMigrateInfo> OnWillMigrate;

        /// <summary>
        /// Static so the reason outlives the destroyed session. CreateAndConnect resets it, and the
        /// timeout, disconnect, error and queue failure paths overwrite it.
        /// </summary>
        public static string LastDisconnectReason { get; protected set; } = string.Empty;

        /// <summary>
        /// This value and the three after it are copied from the server's compatibility reply.
        /// RoomId and QueueName later feed GetRecoverOptions.
        /// </summary>
        public string ConnectedServerProtocol { get; private set; }

        public string ConnectedServerGameSessionId { get; private set; }

        public string ConnectedServerRoomId { get; private set; }

        public string ConnectedServerQueueName { get; private set; }

        /// <summary>
        /// Taken from the compatibility reply and sent with every later request: mods, boundary,
        /// sync and the owned controller.
        /// </summary>
        public int MixId { get; private set; }

        /// <summary>
        /// Stays -1 until this client's controller is claimed. OnWillMigrateMessage ignores
        /// migrations while it is -1.
        /// </summary>
        public int MyControllerKey { get; private set; } = -1;

        /// <summary>
        /// Returns null when there is no local input controller, or when its key is not among this
        /// session's controllers. Otherwise it combines the room and queue from the compatibility
        /// reply with the local player's key and name. HadActiveFungi records whether that player
        /// currently has a Fungi.
        /// </summary>
        public RecoverOptions GetRecoverOptions(string protocol) {
            if (FungiLocalInputController.Instance == null) {
                Debug.LogWarning("No recovery options");
                return null;
            }
            if (!controllers.ContainsKey(FungiLocalInputController.Instance.Key)) {
                Debug.LogWarning("No recovery options");
                return null;
            }
            return new RecoverOptions {
                RoomId = ConnectedServerRoomId,
                QueueName = ConnectedServerQueueName,
                ControllerKey = FungiLocalInputController.Instance.Key,
                Playername = FungiLocalInputController.Instance.PlayerName,
                Protocol = protocol,
                HadActiveFungi = FungiLocalInputController.Instance.Fungi != null
            };
        }

        /// <summary>
        /// Set in Init and cleared in OnDestroy. CreateAndConnect refuses to start a second session
        /// while it is non-null.
        /// </summary>
        public static NetworkClientSession CurrentSession { get; protected set; }

        public GameSessionWrapperArguments Arguments { get; private set; }

        public override bool WebUI { get { return Arguments.UsePolishedUI; } }

        public override bool UseTouchInput { get { return Arguments.UseTouchInput; } }

        /// <summary>
        /// The client never distributes units itself, so it always gets a NoDistributor.
        /// </summary>
        protected override Distributor CreateDistributor(Distributor.DistributorOptions options) {
            return NoDistributor.Create(this);
        }

        /// <summary>
        /// Non-null only when the controller at MyControllerKey is a FungiLocalInputController.
        /// Before the controller claim the key is -1, so this returns null.
        /// </summary>
        public override BlobManager BlobPool {
            get {
                if (controllers.ContainsKey(MyControllerKey)) {
                    FungiLocalInputController local = controllers[MyControllerKey] as FungiLocalInputController;
                    if (local != null) return local.BlobPool;
                }
                return null;
            }
        }

        public SessionState ClientState
        {
            get;
            private set;
        }

        public FungiNetworkClient Client
        {
            get;
            protected set;
        }

        /// <summary>
        /// Stays -1 until the owned-controller request is sent. A NewRemoteController message that
        /// echoes this number is this client's own controller.
        /// </summary>
        int verificationNumber = -1;

        static NetworkClientSession create() {
            GameObject go = new GameObject("ClientSession");
            return go.AddComponent<NetworkClientSession>();
        }

        /// <summary>
        /// Teardown order: unsubscribe the queue timeout, disconnect if still connected, destroy
        /// the client object, and abort the sync handler if it is still syncing. Then restore any
        /// fixed step held during the handshake. CurrentSession is cleared last so that a new
        /// CreateAndConnect can proceed.
        /// </summary>
        protected override void OnDestroy() {
            base.OnDestroy();
            (router as IncomingQueuedMessageRouter).OnTimeOut -= OnQueueTimeOut;
            if (Client != null) {
                if (Client.Connection != null && Client.Connection.isConnected) {
                    Client.Disconnect();
                }
                Destroy(Client.gameObject);
            }
            if (ClientState == SessionState.WaitingForSync && syncHandle != null) {
                syncHandle.Abort();
            }
            if (heldFixedDeltaTime.HasValue) {
                Time.fixedDeltaTime = heldFixedDeltaTime.Value;
            }
            ClientState = SessionState.DestroyedOrDisconnected;
            //done
            CurrentSession = null;
            Debug.Log("Client Session Destroyed");
        }

        /// <summary>
        /// Returns the new session at once while the connection proceeds asynchronously. If a
        /// session already exists, it invokes the callback with an error immediately and returns
        /// null. The failure message is chosen in this order: version mismatch, then recovery
        /// (paused or not), then a generic message. For example, a recovery that fails after an app
        /// pause within the last 120 s reports "Disconnected, you were gone too long...". On
        /// failure the GameObject is destroyed before the callback runs.
        /// </summary>
        public static NetworkClientSession CreateAndConnect(GameSessionWrapperArguments arguments, UnityAction<NetworkClientSessionConnectResult> callback) {
            if (CurrentSession != null) {
                callback.Invoke(new NetworkClientSessionConnectResult("Only one client instance can exist at a time!"));
                return null;
            }
            LastDisconnectReason = string.Empty;
            NetworkClientSession clientSession = create();
            // Init must run before Connect, because Connect uses the Client that Init creates and
            // the timeout path invokes readyResumeCallback.
            clientSession.Init(arguments, (bool result) => {
                if (!result) {
                    //Not connected
                    string disconnectMsg = "Something went wrong :( Please try again...";
                    if (clientSession.versionIncorrect) {
                        disconnectMsg = "The app needs to be updated to play";
                    }
                    else if (clientSession.Arguments.Recover) {
                        if (aSessionDidPauseAfterInit) {
                            disconnectMsg = "Disconnected, you were gone too long...";
                        }
                        else {
                            disconnectMsg = "Unable to (re)connect :(";
                        }
                    }
                    Destroy(clientSession.gameObject);
                    callback.Invoke(new NetworkClientSessionConnectResult(disconnectMsg));

                }
                else {
                    //Connected successfully
                    callback.Invoke(new NetworkClientSessionConnectResult(clientSession));
                }
            });
            clientSession.Connect(arguments.ip, arguments.port);
            return clientSession;
        }

        /// <summary>
        /// Stores the callback that every handshake step reports to and creates the network client.
        /// It also registers this object as the single CurrentSession.
        /// </summary>
        protected void Init(GameSessionWrapperArguments arguments, UnityAction<bool> callback) {
            readyResumeCallback = callback;
            Arguments = arguments;
            Client = FungiNetworkClient.CreateClient(this, new NetworkOptions(arguments.NetworkOptions));
            CurrentSession = this;
            TempFog.Instance.Visible = true;
        }

        UnityAction<bool> readyResumeCallback;

        float connectStartTime;

        /// <summary>
        /// The queued router is created before connecting so that incoming game messages have
        /// somewhere to go. Connecting is the state that OnClientConnect requires.
        /// </summary>
        protected void Connect(string address, int port) {
            router = IncomingQueuedMessageRouter.Create(this, Client, null, null, null);
            ClientState = SessionState.Connecting;
            Client.ConnectViaBaseport(address, port);
            StartCoroutine(ConnectionTimeoutMonitor());
        }

        /// <summary>
        /// Checks the elapsed time once per real-time second, so Time.timeScale and the inflated
        /// fixed step do not affect it. The check runs before each one-second wait, so with a start
        /// at 5.0 s the first check past 20 s (at about 26 s) fails the connection. Setting Error
        /// then ends the loop on the next pass.
        /// </summary>
        IEnumerator ConnectionTimeoutMonitor() {
            connectStartTime = Time.realtimeSinceStartup;
            while(ClientState != SessionState.Ready && ClientState != SessionState.Error && ClientState != SessionState.Disconnected && ClientState != SessionState.DestroyedOrDisconnected) {
                if(Time.realtimeSinceStartup - connectStartTime > 20) {
                    LastDisconnectReason = "Unable to connect, please try again.";
                    Client.LogError("Connection attempt timed out. Last state: " + ClientState);
                    ClientState = SessionState.Error;
                    readyResumeCallback.Invoke(false);
                }
                yield return new WaitForSecondsRealtime(1);
            }
        }

        IEnumerator DestroyAfter() {
            yield return new WaitForSeconds(10);
        }

        /// <summary>
        /// Client.Monitor runs once per fixed step. The pause flag expires when more than 120 real
        /// seconds separate now from the last pause time.
        /// </summary>
        protected override void FixedUpdate() {
            base.FixedUpdate();
            if (Client != null) {
                Client.Monitor();
            }
            if(Time.realtimeSinceStartup - pauseTime > 120) {
                aSessionDidPauseAfterInit = false;
            }
        }

        //wait for compatibility response from server
        protected bool wasWaitingForCompMsg = false;

        //make this more extensible later
        protected bool versionIncorrect = false;

        /// <summary>
        /// Accepted only in Connecting. If the timeout monitor has already moved the state to
        /// Error, this reports failure again. The compatibility request carries the migration and
        /// recovery flags and keys along with the player session id.
        /// </summary>
        public void OnClientConnect(NetworkConnection conn) {
            if (ClientState != SessionState.Connecting) {
                //timed out already?
                Client.LogError("Client state connect mismatch: " + ClientState);
                ClientState = SessionState.Error;
                readyResumeCallback.Invoke(false);
                return;
            }

            ClientState = SessionState.WaitingForCompatibility;

            wasWaitingForCompMsg = true;

            Client.RegisterHandler(Bidirectional.CompatibilityType, onCompatibilityReceived);

            Client.Send(Bidirectional.CompatibilityType, new Bidirectional.CompatibilityMessage {
                CompVersion = Bidirectional.NetworkCompatibilityVersion,
                ServerID = string.Empty,
                PlayerSessionID = Arguments.PlayerSessionId,
                ClientMigrated = Arguments.Migrated,
                MigrateControllerKey = Arguments.MigrateControllerKey,
                ClientRecovery = Arguments.Recover,
                RecoverControllerKey = Arguments.RecoverControllerKey
            });
        }

        //receive compatibility response, then download mods
        private void onCompatibilityReceived(NetworkMessage msg) {
            // The compatibility reply is expected once, so its handler is removed before the reply
            // is read.
            wasWaitingForCompMsg = false;
            Client.UnregisterHandler(Bidirectional.CompatibilityType);

            Bidirectional.CompatibilityMessage comp = msg.ReadMessage<Bidirectional.CompatibilityMessage>();
            // An incompatible server sets versionIncorrect, which makes CreateAndConnect report
            // that the app needs updating.
            if (!comp.IsClientCompatible()) {
                versionIncorrect = true;
                ClientState = SessionState.Error;
                Client.LogError("Server and client are running incompatible versions");
                readyResumeCallback.Invoke(false);
                return;
            }
            versionIncorrect = false;

            ConnectedServerProtocol = comp.Protocol;
            ConnectedServerGameSessionId = comp.ServerID;
            ConnectedServerQueueName = comp.QueueName;
            ConnectedServerRoomId = comp.RoomId;
            MixId = comp.MixId;
            Client.Log("Server ID: " + comp.ServerID);

            ClientState = SessionState.WaitingForMods;
            // Registered before the request is sent so that the mods reply cannot arrive without a
            // handler.
            Client.RegisterHandler(Commands.ModOptionsType, OnModsRecieved);

            Client.Send(Requests.ClientModsRequestType, new Requests.ClientModsRequestMsg { MixId = MixId });
        }

        //receive mods, then download terrain
        void OnModsRecieved(NetworkMessage msg) {
            // A mods reply that arrives in any state other than WaitingForMods fails the
            // handshake.
            if(ClientState != SessionState.WaitingForMods) {
                ClientState = SessionState.Error;
                Client.LogError("Client state mods mismatch: " + ClientState);
                readyResumeCallback.Invoke(false);
                return;
            }

            Client.UnregisterHandler(Commands.ModOptionsType);
            Commands.ModOptionsMsg mods = msg.ReadMessage<Commands.ModOptionsMsg>();

            // The mods built here later supply UpdateTime, which becomes the fixed step once
            // activation succeeds.
            this.Mods = CreateMods(mods);

            Client.Log("Mods recieved: " + mods.ServerPresetName);

            //yield until terrain is generated; the step is given back at activation, or in OnDestroy
            //when the handshake stops before it
            heldFixedDeltaTime = Time.fixedDeltaTime;
            Time.fixedDeltaTime = 99999;

            ClientState = SessionState.WaitingForBoundary;
            Client.RegisterHandler(Commands.BoundaryOptionsType, OnBoundaryRecieved);

            Client.Send(Requests.ClientBoundaryRequestType, new Requests.ClientBoundaryRequestMsg { MixId = MixId });
        }

        //receive terrain, then sync state
        void OnBoundaryRecieved(NetworkMessage msg) {
            // A boundary reply that arrives outside WaitingForBoundary fails the handshake.
            if (ClientState != SessionState.WaitingForBoundary) {
                ClientState = SessionState.Error;
                Client.LogError("Client state boundary mismatch: " + ClientState);
                readyResumeCallback.Invoke(false);
                return;
            }

            Client.Log("Terrain data recieved");

            Commands.TerrainOptionsMsg terrainopts = msg.ReadMessage<Commands.TerrainOptionsMsg>();

            Client.Log("Building terrain map...");

            Terrain = FungiTerrain.CreateClient(terrainopts, this);
            // A null terrain means the client could not build the map from the options, and the
            // handshake stops with Error.
            if(Terrain == null) {
                ClientState = SessionState.Error;
                Client.LogError("Failed to create terrain, generator algoritm might be unsupported!");
                readyResumeCallback.Invoke(false);
                return;
            }

            Client.Log("Requesting sync");

            ClientState = SessionState.WaitingForSync;

            // Reset here and later replaced by the tick stamp of the synced snapshot.
            Ticks = 0;

            // The handler sends its own sync request and registers its chunk handlers. The
            // first-chunk callback only logs, and OnSyncRecieved receives the outcome.
            syncHandle = new ServerToClientStateSyncHandler(Client);
            syncHandle.Receive(Client.Connection, MixId, (int ticks) => {
                //OnFirstReceived
                Debug.Log("RC: " + ticks);
            }, OnSyncRecieved); //onSync keeps a reference to this class
        }

        /// <summary>
        /// Kept so that OnDestroy and OnClientDisconnect can abort it while the state is
        /// WaitingForSync.
        /// </summary>
        ServerToClientStateSyncHandler syncHandle;

        /// <summary>
        /// The fixed step from before the mods arrived, while the handshake holds it at 99999.
        /// </summary>
        float? heldFixedDeltaTime;

        /// <summary>
        /// The server tick count stamped on the snapshot, as returned by ApplyState.
        /// </summary>
        int serverTicksOnBeginSync;

        /// <summary>
        /// After a successful sync it builds the client unit manager, applies the snapshot, and
        /// activates the queued router from the snapshot's queue order. The router replays ticks
        /// from serverTicksOnBeginSync up to endTicks. Only if activation succeeds while the state
        /// is still WaitingForMyController does it restore the fixed step and request this client's
        /// controller.
        /// </summary>
        void OnSyncRecieved(bool success, int endTicks) {
            if (!success) {
                ClientState = SessionState.Error;
                Client.LogError("Sync failed!");
                readyResumeCallback.Invoke(false);
                return;
            }
            else if (ClientState != SessionState.WaitingForSync) {
                ClientState = SessionState.Error;
                Client.LogError("Sync failed!");
                readyResumeCallback.Invoke(false);
                return;
            }

            ClientState = SessionState.WaitingForMyController;

            //create distributor
            Distributor = NoDistributor.Create(this);
            // Must exist before ApplyState, which spawns every synced unit into it.
            UnitManager = ClientUnitManager.Create(this, Terrain.TerrainData.MaxRadius);

            Client.Log("Client apply sync");
            serverTicksOnBeginSync = syncHandle.ApplyState(this);

            Client.Log("Activating queue, starting from " + syncHandle.ServerQueueOrder);
            IncomingQueuedMessageRouter queuedRouter = router as IncomingQueuedMessageRouter;
            // OnDestroy removes this subscription again.
            queuedRouter.OnTimeOut += OnQueueTimeOut;

            // Set before activation so the per-tick callback counts up from the snapshot. For
            // example, a snapshot at 500 followed by a callback with 3 leaves Ticks at 503.
            Ticks = serverTicksOnBeginSync;
            Debug.Log("server ticks on begin sync: " + Ticks + " EndTicks: " + endTicks);
            queuedRouter.Activate(this, Terrain, UnitManager, syncHandle.ServerQueueOrder, serverTicksOnBeginSync, endTicks, (int ticks) => {
                Ticks += ticks;
                UnitManager.Sync(ticks);
            }, (bool activateSuccess) => {
                if(!activateSuccess || ClientState != SessionState.WaitingForMyController) {
                    ClientState = SessionState.Error;
                    Client.LogError("Sync failed!");
                    readyResumeCallback.Invoke(false);
                    return;
                }
                Client.Log("Received game state and activation was a success, sending controller request");
                Debug.Log("RECOVERKEY: " + Arguments.RecoverControllerKey);
                // The handshake's 99999 step is replaced by the mods' update time. The held value
                // is dropped so that OnDestroy does not overwrite this step later.
                Time.fixedDeltaTime = Mods.UpdateTime;
                heldFixedDeltaTime = null;

                // Random.Range with int bounds excludes the upper bound, so the number always lies
                // between 1 + frames and int.MaxValue - frames - 2. It is therefore never the
                // initial -1. With 100 rendered frames, the range is 101 to int.MaxValue - 102,
                // excluding the top.
                verificationNumber = UnityEngine.Random.Range(1 + Time.renderedFrameCount, int.MaxValue - Time.renderedFrameCount - 1);

                Client.Send(Requests.ClientRequestOwnedControllerType, new Requests.ClientRequestOwnedControllerMsg { VerificationNumber = verificationNumber, PlayerName = Arguments.initialPreferredPlayerName, MixId = MixId });
            });
        }

        /// <summary>
        /// A null controller is accepted only for migrated or recovering sessions, whose controller
        /// is already registered from the sync. Otherwise a null controller fails the session.
        /// Reaching Ready also ends the connection timeout loop before the callback reports
        /// success.
        /// </summary>
        private void FinalizeSession(RemoteClientPlayerController myController) {
            if(myController != null) {
                AddController(myController);
            }
            else if(!Arguments.Migrated && !Arguments.Recover) {
                Client.LogError("Finaling session but myController != null");
                ClientState = SessionState.Error;
                IsInitialized = false;

                readyResumeCallback.Invoke(false);
                return;
            }

            ClientState = SessionState.Ready;
            IsInitialized = true;
            StartUpTime = System.DateTime.Now;

            Console = new ClientConsole(this);
            Client.Log("Ready!");

            aSessionDidPauseAfterInit = false;

            readyResumeCallback.Invoke(true);
        }

        /// <summary>
        /// Overridable hook. The base version builds a RemoteClientPlayerController on the client's
        /// own connection.
        /// </summary>
        protected virtual RemoteClientPlayerController CreateMyController(string playerName, Color controllerColor, int myControllerKey, NetworkConnection conn) {
            return RemoteClientPlayerController.CreatePlayer(playerName, controllerColor, this, myControllerKey, Client.Connection);
        }

        //called by global message handling
        public void OnNewRemoteController(Commands.NewRemoteControllerMsg msg) {
            //see if it's me
            if(msg.VerificationNumber == verificationNumber) {
                Debug.Log("Verification number match: " + verificationNumber);


                // This client's own controller is accepted only while it is waiting for one.
                // Receiving it in any other state fails the handshake.
                if (ClientState == SessionState.WaitingForMyController) {
                    
                    int myKey = msg.Key;
                    Client.Log("Received controller, key: " + myKey);
                    //now we can start


                    //===========================
                    //IF WE MIGRATED
                    //==========================
                    if(msg.IsMigrationClaim) {
                        // A migration claim is honoured only when this client connected as
                        // migrated or recovering. Otherwise execution falls through and creates a
                        // new controller.
                        if(Arguments.Migrated || Arguments.Recover) {
                            if(controllers.ContainsKey(myKey)) {
                                Client.Log("Session was migrated, overtaking controller!");

                                //setup controller with the prototype from the sync state
                                RemoteClientPlayerController controller = RemoteClientPlayerController.ConvertRemoteClient(controllers[myKey] as RemoteClientController, this);
                                // The synced remote controller for this key is replaced by the
                                // converted player controller in both dictionaries. It is already
                                // registered, so FinalizeSession gets null and does not add it
                                // again.
                                controller.DidSpawnFungi += OnControllerDidSpawnFungi;
                                controllers[myKey] = controller;
                                remoteControllerEvents[myKey] = controller;

                                MyControllerKey = myKey;

                                FinalizeSession(null);
                                return;
                            }
                            else {
                                Client.LogError("OnNewRemoteController verification number matches and is a migration claim, but that key is not present! Something must have went wrong when syncing state");
                                ClientState = SessionState.Error;
                                readyResumeCallback.Invoke(false);
                                return;
                            }
                        }
                    }

                    //===========================
                    //NEW
                    //==========================
                    RemoteClientPlayerController myController = CreateMyController(msg.PlayerName, msg.ControllerColor, myKey, Client.Connection);
                    // The key is recorded before FinalizeSession adds the controller, so BlobPool
                    // can find it from then on.
                    MyControllerKey = myKey;
                    FinalizeSession(myController);
                    return;
                }
                else {
                    Client.LogError("Received New Controller Message with this session's verification number but the client state is not waiting for it!");
                    ClientState = SessionState.Error;
                    readyResumeCallback.Invoke(false);
                    return;
                }
            }
            else {
                // Migration claims for other players' keys are ignored.
                if (msg.IsMigrationClaim) {
                    Client.Log("Some other player's migration spot is claimed");
                    return;
                }

                // A key that already exists is logged and ignored rather than replaced.
                if (controllers.ContainsKey(msg.Key)) {
                    Client.LogError("New controller key already exists!");
                    return;
                }

                RemoteClientController controller = RemoteClientController.CreateNew(msg.PlayerName, msg.ControllerColor, msg.Key, this);
                AddController(controller);

            }
        }

        /// <summary>
        /// Keys this session does not know are ignored.
        /// </summary>
        public void OnRemovedRemoteController(Commands.RemovedRemoteControllerMsg msg) {
            if (controllers.ContainsKey(msg.Key)) {
                RemoveController(controllers[msg.Key]);
            }
        }

        public System.Action<FungiController, string> OnChatMessageReceivedEvent;

        /// <summary>
        /// The chat event fires only for messages from known controller keys.
        /// </summary>
        public void OnChatMessage(Bidirectional.ChatMessage msg) {
            if (controllers.ContainsKey(msg.ControllerKey)) {
                OnChatMessageReceivedEvent?.Invoke(controllers[msg.ControllerKey], msg.Body);
            }
        }

        public System.Action<Commands.EligableForHallOfFameMessage> OnEligableHofEvent;
        public System.Action<Commands.EnteredHallOfFameMessage> OnEnterHofEvent;

        public void OnEligableHof(Commands.EligableForHallOfFameMessage msg) {
            if (OnEligableHofEvent != null) OnEligableHofEvent(msg);
        }

        public void OnEnterHof(Commands.EnteredHallOfFameMessage msg) {
            if (OnEnterHofEvent != null) OnEnterHofEvent(msg);
        }

        //OnTimeout
        void OnQueueTimeOut() {
            // Reason code Q. Destroying the object leads OnDestroy to disconnect, and
            // readyResumeCallback is not invoked here.
            LastDisconnectReason = "Connection timed out! (Code: Q)";
            if (!isDestroyed) {
                //disconnect
                Destroy(gameObject);
            }
        }

        //OnExceptionInQueueProcess
        public override void OnQueueError(Exception e) {
            // Reason code QE, with the same teardown as a queue timeout.
            Client.LogError("ERROR QUEUE: " + e);
            LastDisconnectReason = "Connection timed out! (Code: QE)";
            if(!isDestroyed) {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Only the AFK packet type is decoded, and it marks the named controller as AFK while
        /// ignoring unknown keys. Every other type is logged as raw data.
        /// </summary>
        public void OnJSONDataMessage(Commands.JSONData msg) {
            string nestedData;
            int packetType = Commands.JSONDataNestedData.GetNestedData(msg, out nestedData);
            if(packetType == Commands.JSONMSG_AFK) {
                Commands.JSONMsg_Afk afk = JsonUtility.FromJson<Commands.JSONMsg_Afk>(nestedData);

                FungiController controller;
                if (controllers.TryGetValue(afk.ControllerKey, out controller)) {
                    controller.AFK = true;
                }
            }
            else {
                Client.Log(msg.Data);
            }
        }

        public void SendAccessCommand(string cmd) {
            // Commands are sent only when the connect arguments contain an access key.
            if (string.IsNullOrEmpty(Arguments.AccessKey)) {
                Client.Log("No access key");
                return;
            }
            Client.Send(Commands.AccessCommandType, new Commands.AccessCommand { Command = cmd });
        }

        /// <summary>
        /// Any disconnect before Ready also fails the pending connect callback, unless an Error state
        /// already has; after Ready it only tears the session down.
        /// </summary>
        public void OnClientDisconnect(NetworkConnection conn) {
            // During the sync wait, aborting the handler unregisters its chunk handlers.
            if(ClientState == SessionState.WaitingForSync) {
                LastDisconnectReason = "Unable to sync gamestate";
                Client.Log("Aborting sync handler");
                if (syncHandle != null) syncHandle.Abort();
            }
            else {
                LastDisconnectReason = "Disconnected from server";
            }

            // Computed before the state is overwritten with Disconnected. For example, a
            // disconnect in WaitingForMods fails the connect callback, while one in Ready only
            // destroys the session.
            bool abortConnect = ClientState != SessionState.Ready && ClientState != SessionState.Error;


            ClientState = SessionState.Disconnected;

            if (conn != null) {
                Client.Log("Client disconnected. Last message time was: " + conn.lastMessageTime + " Time now: " + Time.realtimeSinceStartup + " delta: " + (Time.realtimeSinceStartup - conn.lastMessageTime));
                if (conn.lastError != NetworkError.Ok) {
                    Client.LogWarning("Last error message: " + conn.lastError.ToString());
                }
            }
            else {
                Client.Log("Client disconnected, networkconnection not available. Probably due to disconnect in background");
            }

            if (!isDestroyed) {
                Destroy(gameObject);
            }

            if(abortConnect) {
                readyResumeCallback.Invoke(false);
            }
        }

        public void OnClientError(NetworkConnection conn, int errorCode) {
            LastDisconnectReason = "Some error happened: " + errorCode;
            Client.LogError("Client error: " + errorCode);
            // As for a disconnect, an error before Ready also fails the pending connect callback.
            bool abortConnect = ClientState != SessionState.Ready && ClientState != SessionState.Error;
            if(!isDestroyed) {
                Destroy(gameObject);
            }
            if(abortConnect) {
                // Error is set only before Ready. A session that is already Ready keeps its state
                // but is still destroyed.
                ClientState = SessionState.Error;
                readyResumeCallback.Invoke(false);
            }
        }

        //Migration occurs when the server for some reason terminates the process
        //We can quickly check if we can still play, but ask the matchmaker for a new server
        //the matchmaker will prepare the new server, tell all systems which server id will come up,
        //then clients will reconnect to that spesific server instance
        //if the selected server somehow fails the matchmaker will ask to make a new one

        //The key is to wait for the matchmaker to select a server, but become unresponsive in the meantime
        //if this happens and the server crashes there is nothing we can do to get back, because the server will assume
        //the client is unresponsive to

        //1. Server receives kill process message (optionally intercepted by any scripts)
        //2. Clients receive migration message
        //3. Start migration

        public class ClientMigrateInfo {
            /// <summary>
            /// Filled from the will-migrate message plus this client's own controller key.
            /// </summary>
            public string MigrateId;
            public string QueueName;
            public int ControllerKey;
        }

        /// <summary>
        /// Ignored until this client owns a controller. Otherwise the session is blocked and
        /// OnWillMigrate receives the migration id, queue and key.
        /// </summary>
        public void OnWillMigrateMessage(Commands.WillMigrateMessage msg) {
            if (MyControllerKey == -1) {
                Client.LogWarning("Server will migrate but MyControllerKey = -1");
                return;
            }
            Blocked = true;
            Client.LogWarning("Server will migrate: " + msg.MigrateId);

            OnWillMigrate?.Invoke(new Network.ClientMigrateInfo { MigrateId = msg.MigrateId, QueueName = msg.QueueName, ControllerKey = MyControllerKey });
        }

        public void OnClientNotReady(NetworkConnection conn) {
            
        }

        public void OnStartClient(NetworkClient client) {
            
        }

        public void OnStopClient() {
            Client.Log("Client stop");
        }

        public void OnClientSceneChanged(NetworkConnection conn) {
            //nothing
        }

        /// <summary>
        /// Static real-time stamp of the last pause. FixedUpdate compares it against 120 s.
        /// </summary>
        private static float pauseTime;

        /// <summary>
        /// If this client's controller is a local input controller with a live Fungi, the client
        /// asks for it to be killed before quitting.
        /// </summary>
        private void OnApplicationQuit() {
            if (controllers.TryGetValue(MyControllerKey, out FungiController controller)) {
                FungiLocalInputController inputController = controller as FungiLocalInputController;
                if (inputController != null) {
                    if(inputController.Fungi != null) {
                        inputController.RequestKill();
                    }
                }
            }
        }

        /// <summary>
        /// Only the pause event is recorded, and resuming leaves both the flag and the time
        /// unchanged.
        /// </summary>
        private void OnApplicationPause(bool pause) {
            if(pause) {
                aSessionDidPauseAfterInit = true;
                pauseTime = Time.realtimeSinceStartup;
            }
        }

        void Update() {
            
        }
    }
}
