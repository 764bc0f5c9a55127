/*
 * Stands for the local player when the game runs as a network client. The Request* overrides send
 * a message over the connection and leave the game state alone: the spawn requests return null,
 * and the others return the Send result, sometimes after a local check such as CanBurst. When the
 * server's echo arrives, the On* handlers apply it through RemoteClientController's shared Apply*
 * methods. ConvertRemoteClient replaces an already synced RemoteClientController with this class
 * and keeps its fungi. Both factories set the static Instance and localInputControllerIsPresent.
 */
using UnityEngine;
using UnityEngine.Networking;
using UI;
using static Network.Bidirectional;

namespace Network {
    /// <summary>
    /// The local player over the network: its requests go to the server, and the state changes only
    /// when the server's echo reaches the On* handlers.
    /// </summary>
    public class RemoteClientPlayerController : FungiLocalInputController, IRemoteClientControllerEvents, ICanSendChatMessages {
        /// <summary>
        /// Carries every request and chat message to the server; a factory sets it, and InitNew
        /// fills it in while it is still null.
        /// </summary>
        NetworkConnection connection;

        public override SerializedControllerType ControllerType { get { return SerializedControllerType.RemoteClientPlayerController; } }
        public override string ControllerTypeDesc { get { return "RemoteClientPlayerController"; } }

        public static RemoteClientPlayerController CreatePlayer(string playerName, Color color, NetworkClientSession session, int key, NetworkConnection connection) {
            var controller = new GameObject("Remote Client Player Controller").AddComponent<RemoteClientPlayerController>();
            // Set before InitNew so that its null check keeps this connection.
            controller.connection = connection;
            controller.InitNew(playerName, color, session, key);
            localInputControllerIsPresent = true;
            Instance = controller;
            return controller;
        }

        /// <summary>
        /// Takes over key, name, colour, fungi and scores of the controller synced for this player.
        /// </summary>
        public static RemoteClientPlayerController ConvertRemoteClient(RemoteClientController remote, NetworkClientSession session) {
            var controller = new GameObject("Remote Client Player Controller").AddComponent<RemoteClientPlayerController>();
            controller.connection = session.Client.Connection;
            controller.InitNew(remote.PlayerName, remote.ControllerColor, session, remote.Key);
            // Copied after InitNew, so these values are what the new controller ends up with.
            controller.BestScore = remote.BestScore;
            controller.LastSentBestScore = remote.LastSentBestScore;
            // ReleaseFungi unhooks the old controller from the fungi, so destroying its GameObject
            // below leaves the fungi in place.
            controller.fungi = remote.ReleaseFungi();
            if (controller.fungi != null) {
                // Binding and subscribing to WillDestroy make this controller the owner, restoring
                // what ReleaseFungi removed; a null fungi skips both steps.
                controller.fungi.BindToController(controller);
                controller.fungi.WillDestroy += controller.FungiWillDestroy;
            }
            // Must run after ReleaseFungi; before it, the old controller would still hold the
            // fungi when destroyed.
            Destroy(remote.gameObject);
            localInputControllerIsPresent = true;
            Instance = controller;
            return controller;
        }

        public override void InitNew(string playerName, Color color, Session session, int key) {
            // The fallback runs only when no connection was set beforehand, and it assumes the
            // session is a NetworkClientSession.
            if (connection == null) connection = (session as NetworkClientSession).Client.Connection;
            base.InitNew(playerName, color, session, key);
        }

        protected override void CreateChatConsole() {
            SimpleChat.Create(session as NetworkClientSession, this);
        }

        public void SendChatMessage(string message) {
            connection.Send(ChatMessageType, new ChatMessage { ControllerKey = Key, Body = message });
        }

        #region Requests sent to the server

        public override Fungi RequestSpawnFungi(bool rewarded = false) {
            // Position and energy are chosen here; nothing spawns until the server echoes a
            // SpawnFungiMsg to OnSpawnFungi, which is why null is returned. A rewarded spawn uses
            // RewardedSpawnEnergy, and any other spawn uses SpawnEnergy.
            connection.Send(SpawnFungiType, new SpawnFungiMsg {
                ControllerKey = Key,
                WorldPos = session.Terrain.RandomFungiSpawnPosition,
                Color = ControllerColor,
                Energy = rewarded ? session.Mods.RewardedSpawnEnergy : session.Mods.SpawnEnergy,
                RewardedSpawn = rewarded
            });
            return null;
        }

        public override Fungi RequestSpawnFungiZeroZero() {
            connection.Send(SpawnFungiType, new SpawnFungiMsg { ControllerKey = Key, WorldPos = Vector2.zero, Color = ControllerColor, Energy = GameConstants.ZeroZeroHackEnergy });
            return null;
        }

        public override bool RequestKill() {
            // Without a fungi there is no key to send, so nothing is sent and false is returned.
            if (Fungi == null) return false;
            return connection.Send(KillFungiType, new KillFungiMsg { ControllerKey = Key, FungiKey = Fungi.Key });
        }

        public override RemoteSpawnOptions RequestSpawnOptions(SpawnOptions options) {
            // A null options object sends nothing; otherwise the result is still null, because the
            // options exist only once the echo reaches OnSpawnOptions.
            if (options == null) return null;
            var msg = SpawnOptionsMsg.FromSpawnOptions(options);
            // FromSpawnOptions does not know the controller, so the key is filled in here.
            msg.ControllerKey = Key;
            connection.Send(SpawnOptionsType, msg);
            return null;
        }

        public override bool RequestInvertAxon(Axon axon) {
            return connection.Send(InvertAxonType, new InvertAxonMsg { ControllerKey = Key, AxonKey = axon.Key });
        }

        public override bool RequestDetachAxon(Axon axon) {
            // When the mods forbid detaching, the && skips the send and returns false; upgrade,
            // burst and anchor guard the send the same way with the node's own checks.
            return session.Mods.AllowDetach && connection.Send(DetachAxonType, new DetachAxonMsg { ControllerKey = Key, AxonKey = axon.Key });
        }

        public override bool RequestUpgradeNodeRange(Node node) {
            return node.CanUpgradeRange && connection.Send(UpgradeNodeRangeType, new UpgradeNodeRangeMsg { ControllerKey = Key, NodeKey = node.Key });
        }

        public override bool RequestBurst(Node node) {
            // The node's energy at request time travels with the message and comes back as
            // StartEnergy in ApplyBurst.
            return node.CanBurst && connection.Send(BurstType, new BurstMsg { ControllerKey = Key, NodeKey = node.Key, StartEnergy = node._pureEnergy });
        }

        public override bool RequestAnchor(Node node) {
            return node.CanAnchor && connection.Send(AnchorType, new AnchorMsg { ControllerKey = Key, NodeKey = node.Key, NodeEnergyBefore = node._pureEnergy });
        }

        public override bool RequestChangeColor(byte red, byte green, byte blue) {
            return connection.Send(ChangeColorType, new ChangeColorMsg { ControllerKey = Key, Red = red, Green = green, Blue = blue });
        }

        #endregion

        #region The server's echo

        /// <summary>
        /// Echoes of this player's own requests go through the same Apply* code as other players'
        /// actions.
        /// </summary>
        public Fungi OnSpawnFungi(SpawnFungiMsg msg) => RemoteClientController.ApplySpawnFungi(this, msg);
        public RemoteSpawnOptions OnSpawnOptions(SpawnOptionsMsg msg) => RemoteClientController.ApplySpawnOptions(this, msg);
        public bool OnInvertAxon(InvertAxonMsg msg) => RemoteClientController.ApplyInvertAxon(this, msg);
        public bool OnDetachAxon(DetachAxonMsg msg) => RemoteClientController.ApplyDetachAxon(this, msg);
        public bool OnUpgradeNodeRange(UpgradeNodeRangeMsg msg) => RemoteClientController.ApplyUpgradeNodeRange(this, msg);
        public bool OnBurst(BurstMsg msg) => RemoteClientController.ApplyBurst(this, msg);
        public bool OnAnchor(AnchorMsg msg) => RemoteClientController.ApplyAnchor(this, msg);
        public bool OnKill(KillFungiMsg msg) => RemoteClientController.ApplyKill(this, msg);
        public bool OnChangeColor(ChangeColorMsg msg) => RemoteClientController.ApplyChangeColor(this, msg);

        #endregion
    }
}
