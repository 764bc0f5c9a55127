/*
 * Applies, on a client, the actions the server relays for a controller that is not the local
 * player's. Each On* handler hands its message to a static Apply* method that accepts any
 * FungiController, so RemoteClientPlayerController runs the same code for its own echoes. Apply*
 * methods that name an axon or node look it up by key in the session's UnitManager and return
 * false, changing nothing, when the key is unknown; otherwise the controller's Execute* method
 * makes the change. ReleaseFungi lets another controller take over the fungi before this one is
 * destroyed.
 */
using System.IO;
using UnityEngine;
using static Network.Bidirectional;

namespace Network {
    /// <summary>
    /// Another player's controller on this client: it only applies the actions the server relays.
    /// </summary>
    public class RemoteClientController : FungiController, IRemoteClientControllerEvents {
        public override bool IsLocal { get { return false; } }
        public override SerializedControllerType ControllerType { get { return SerializedControllerType.RemoteClientController; } }
        public override string ControllerTypeDesc { get { return "RemoteClientController"; } }

        public static RemoteClientController CreateNew(string playerName, Color color, int key, Session session) {
            var controller = new GameObject("Remote Client Controller").AddComponent<RemoteClientController>();
            controller.InitNew(playerName, color, session, key);
            return controller;
        }

        /// <summary>
        /// Like CreateNew, except that InitDeserialized reads the controller's state from the
        /// reader, which must be positioned at a serialized controller.
        /// </summary>
        public static RemoteClientController CreateDeserialized(BinaryReader reader, Session session) {
            var controller = new GameObject("Remote Client Controller").AddComponent<RemoteClientController>();
            controller.InitDeserialized(reader, session);
            return controller;
        }

        /// <summary>
        /// Hands the fungi over to another controller, so this one no longer kills it when destroyed.
        /// </summary>
        public Fungi ReleaseFungi() {
            // Unsubscribing from WillDestroy means a later destruction of the fungi no longer
            // calls back into this controller; with no fungi, null is returned and nothing else
            // changes.
            var released = fungi;
            if (released != null) released.WillDestroy -= FungiWillDestroy;
            // The caller becomes the owner and must bind the fungi itself, as ConvertRemoteClient
            // does.
            fungi = null;
            return released;
        }

        public Fungi OnSpawnFungi(SpawnFungiMsg msg) => ApplySpawnFungi(this, msg);
        public RemoteSpawnOptions OnSpawnOptions(SpawnOptionsMsg msg) => ApplySpawnOptions(this, msg);
        public bool OnInvertAxon(InvertAxonMsg msg) => ApplyInvertAxon(this, msg);
        public bool OnDetachAxon(DetachAxonMsg msg) => ApplyDetachAxon(this, msg);
        public bool OnUpgradeNodeRange(UpgradeNodeRangeMsg msg) => ApplyUpgradeNodeRange(this, msg);
        public bool OnBurst(BurstMsg msg) => ApplyBurst(this, msg);
        public bool OnAnchor(AnchorMsg msg) => ApplyAnchor(this, msg);
        public bool OnKill(KillFungiMsg msg) => ApplyKill(this, msg);
        public bool OnChangeColor(ChangeColorMsg msg) => ApplyChangeColor(this, msg);

        // The relayed actions go through the controller's own Execute* (shared with RemoteClientPlayerController).
        public static Fungi ApplySpawnFungi(FungiController c, SpawnFungiMsg msg) {
            // Position, energy, colour and both keys come from the message and are not chosen
            // here.
            return c.ExecuteSpawnFungi(msg.WorldPos, msg.Energy, msg.Color, msg.FungiKey, msg.NodeKey);
        }

        public static RemoteSpawnOptions ApplySpawnOptions(FungiController c, SpawnOptionsMsg msg) {
            // The caller gets back the same options instance that ExecuteSpawnOptions was given.
            var options = RemoteSpawnOptions.FromMessage(msg);
            c.ExecuteSpawnOptions(options);
            return options;
        }

        public static bool ApplyInvertAxon(FungiController c, InvertAxonMsg msg) {
            // An unknown axon key gives false, and ExecuteInvertAxon is not called.
            if (!c.session.UnitManager.AllAxons.TryGetValue(msg.AxonKey, out Axon axon)) return false;
            c.ExecuteInvertAxon(axon);
            return true;
        }

        public static bool ApplyDetachAxon(FungiController c, DetachAxonMsg msg) {
            if (!c.session.UnitManager.AllAxons.TryGetValue(msg.AxonKey, out Axon axon)) return false;
            c.ExecuteDetachAxon(axon);
            return true;
        }

        public static bool ApplyUpgradeNodeRange(FungiController c, UpgradeNodeRangeMsg msg) {
            // The && skips ExecuteUpgradeNodeRange when the node key is unknown and returns false;
            // otherwise the result is whatever that Execute method reports.
            return c.session.UnitManager.AllNodes.TryGetValue(msg.NodeKey, out Node node) && c.ExecuteUpgradeNodeRange(node);
        }

        public static bool ApplyBurst(FungiController c, BurstMsg msg) {
            return c.session.UnitManager.AllNodes.TryGetValue(msg.NodeKey, out Node node) && c.ExecuteBurst(node, msg.StartEnergy);
        }

        public static bool ApplyAnchor(FungiController c, AnchorMsg msg) {
            return c.session.UnitManager.AllNodes.TryGetValue(msg.NodeKey, out Node node) && c.ExecuteAnchor(node, msg.NodeEnergyBefore);
        }

        public static bool ApplyKill(FungiController c, KillFungiMsg msg) {
            // Nothing in the message is read: the controller kills its own current fungi, and with
            // no fungi it returns false.
            if (c.Fungi == null) return false;
            c.ExecuteKill();
            return true;
        }

        public static bool ApplyChangeColor(FungiController c, ChangeColorMsg msg) {
            return c.ExecuteChangeColor(msg.Red, msg.Green, msg.Blue);
        }
    }
}
