// Stand-in for the game server: answers the client's handshake and relays each action back as the queued
// message the clients apply (with fresh unit keys and the tick moving on); it does not simulate the game.
// It only adds what the clients wait for the server to send: a food drained by leeching is destroyed, a
// detached link is destroyed, a grabbed powerup is held and a used one travels and engages; access
// commands migrate, drop (the connection, keeping the player for recovery) and hof.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Network;
using UnityEngine;
using UnityEngine.Networking;
using static Network.Bidirectional;
using static Network.Commands;

namespace StandInServer
{
    public class GameServer
    {
        class Player { public int Key; public string Name; public Color Color; public NetworkConnection Conn; public bool Migrating; public int FungiKey = -1; }
        class FungiUnits { public int Controller; public List<int> Nodes = new List<int>(); public List<int> Axons = new List<int>(); }
        class Handshake { public CompatibilityMessage Comp; public bool Synced; }

        readonly NetworkServerSimple2 server = new NetworkServerSimple2();
        readonly ModOptionsMsg mods;
        readonly float radius;
        readonly Stopwatch clock = Stopwatch.StartNew();
        readonly System.Random random = new System.Random();
        /// <summary>The queued messages a joining client replays; those of a dead fungi or a gone player are dropped.</summary>
        readonly List<(short type, MessageBase msg, int fungi, int controller)> history = new List<(short, MessageBase, int, int)>();
        readonly Dictionary<int, Handshake> handshakes = new Dictionary<int, Handshake>();
        readonly Dictionary<int, Player> players = new Dictionary<int, Player>();
        readonly Dictionary<int, FungiUnits> fungis = new Dictionary<int, FungiUnits>();
        readonly Dictionary<int, int> foods = new Dictionary<int, int>();
        readonly Dictionary<int, Vector2> positions = new Dictionary<int, Vector2>();
        /// <summary>The relayed leeches of a food (food key, fungi key), the powerup state changes due at a later tick.</summary>
        readonly List<(int food, int fungi)> leeches = new List<(int, int)>();
        readonly List<(int tick, PowerupStateChangeMsg msg, int fungi)> later = new List<(int, PowerupStateChangeMsg, int)>();
        int order, nextUnitKey = 1, nextControllerKey = 1, migrations, stepped;

        public int Port => server.listenPort;
        public int Tick => (int)(clock.Elapsed.TotalSeconds / mods.UpdateTime);

        class Ticker : MonoBehaviour { public Action Step; void Update() => Step(); }

        /// <summary>A preset (ModPreset) gives the clients its mods and, when its terrain's CurrentRadius is set, the disc's radius.</summary>
        public GameServer(int port, ModPreset preset = null)
        {
            mods = preset?.ModOptions ?? new ModOptionsMsg();
            radius = preset?.Terrain.CurrentRadius > 0 ? preset.Terrain.CurrentRadius : 60f;
            var ticker = new GameObject("Stand-in server").AddComponent<Ticker>();
            ticker.Step = Step;
            UnityEngine.Object.DontDestroyOnLoad(ticker.gameObject);
            if (!server.Listen(port)) throw new IOException("Cannot listen on 127.0.0.1:" + port);
            server.RegisterHandler(MsgType.Disconnect, OnDisconnect);
            server.RegisterHandler(CompatibilityType, m => {
                var comp = m.ReadMessage<CompatibilityMessage>();
                handshakes[m.conn.connectionId] = new Handshake { Comp = comp };
                m.conn.Send(CompatibilityType, new CompatibilityMessage { CompVersion = NetworkCompatibilityVersion, ServerID = "standin-1", RoomId = "room-1", QueueName = "default", Protocol = "TCP" });
            });
            server.RegisterHandler(Requests.ClientModsRequestType, m => m.conn.Send(ModOptionsType, mods));
            server.RegisterHandler(Requests.ClientBoundaryRequestType, m => m.conn.Send(BoundaryOptionsType, Terrain()));
            server.RegisterHandler(Requests.ClientSyncRequestType, OnSyncRequest);
            server.RegisterHandler(Requests.SyncHandlePartialConfirmType, m => { });
            server.RegisterHandler(Requests.ClientRequestOwnedControllerType, OnRequestController);
            server.RegisterHandler(ChatMessageType, m => {
                var chat = m.ReadMessage<ChatMessage>();
                if (!PlayerOf(m.conn, out var p)) return;
                chat.ControllerKey = p.Key;
                foreach (var h in handshakes) if (h.Value.Synced) Conn(h.Key)?.Send(ChatMessageType, chat);
            });
            server.RegisterHandler(AccessCommandType, OnAccessCommand);
            server.RegisterHandler(SpawnFungiType, m => Relay<SpawnFungiMsg>(m, (p, msg) => {
                if (p.FungiKey >= 0) return false;
                msg.FungiKey = nextUnitKey++;
                msg.NodeKey = nextUnitKey++;
                p.FungiKey = msg.FungiKey;
                if (msg.Energy == GameConstants.ZeroZeroHackEnergy) msg.Energy = mods.SpawnEnergy;
                positions[msg.NodeKey] = msg.WorldPos;
                fungis[msg.FungiKey] = new FungiUnits { Controller = p.Key, Nodes = { msg.NodeKey } };
                return true;
            }));
            server.RegisterHandler(SpawnOptionsType, m => Relay<SpawnOptionsMsg>(m, (p, msg) => {
                if (!fungis.TryGetValue(msg.FungiKey, out var units) || units.Controller != p.Key) return false;
                msg.NewNodeKey = nextUnitKey++;
                msg.NewAxonKey = nextUnitKey++;
                var type = (SpawnOptions.SpawnTypes)msg.SpawnType;
                if (type == SpawnOptions.SpawnTypes.New || type == SpawnOptions.SpawnTypes.Leech) units.Nodes.Add(msg.NewNodeKey);
                if (type != SpawnOptions.SpawnTypes.GrabPU) units.Axons.Add(msg.NewAxonKey);
                positions[msg.NewNodeKey] = msg.WorldPos;
                if (type == SpawnOptions.SpawnTypes.Leech && foods.ContainsKey(msg.TargetKey)) leeches.Add((msg.TargetKey, msg.FungiKey));
                return true;
            }, OnSpawned));
            server.RegisterHandler(KillFungiType, m => Relay<KillFungiMsg>(m, (p, msg) => {
                if (p.FungiKey < 0) return false;
                msg.FungiKey = p.FungiKey;
                return true;
            }, (p, msg) => DestroyFungiUnits(p)));
            server.RegisterHandler(InvertAxonType, m => Relay<InvertAxonMsg>(m));
            server.RegisterHandler(DetachAxonType, m => Relay<DetachAxonMsg>(m, null, (p, msg) => {
                if (fungis.TryGetValue(p.FungiKey, out var units) && units.Axons.Remove(msg.AxonKey))
                    Queue(BaseUnitDestroyType, new BaseUnitDestroyMsg { Key = msg.AxonKey }, p.FungiKey, p.Key);
            }));
            server.RegisterHandler(UpgradeNodeRangeType, m => Relay<UpgradeNodeRangeMsg>(m));
            server.RegisterHandler(BurstType, m => Relay<BurstMsg>(m));
            server.RegisterHandler(AnchorType, m => Relay<AnchorMsg>(m));
            server.RegisterHandler(ChangeColorType, m => Relay<ChangeColorMsg>(m, (p, msg) => {
                p.Color = new Color(msg.Red / 255f, msg.Green / 255f, msg.Blue / 255f, 1f);
                return true;
            }));

            // Some food and powerups at start.
            for (int i = 0; i < 40; i++)
            {
                foods[nextUnitKey] = random.Next(30, 400);
                Queue(SpawnFoodType, new SpawnFoodMsg { WorldPos = RandomPosition(), Energy = foods[nextUnitKey], Key = nextUnitKey++ });
            }
            foreach (var type in new[] { Powerups.PowerupTypes.Haste, Powerups.PowerupTypes.Long, Powerups.PowerupTypes.Cut, Powerups.PowerupTypes.AutoLeech })
                Queue(SpawnPowerupType, new SpawnPowerupMsg { WorldPos = RandomPosition(), PowerupType = (int)type, Key = nextUnitKey++ });
        }

        /// <summary>Runs the queued connects and messages and the ticks gone by (the player loop also does it when it runs).</summary>
        public void Update()
        {
            server.Update();
            Step();
        }

        public void Stop() => server.Stop();

        /// <summary>Each tick takes LeechRate from a food for each node leeching it and destroys an emptied food; then sends the powerup state changes due.</summary>
        void Step()
        {
            for (; stepped < Tick; stepped++)
                foreach (var (food, fungi) in leeches.ToArray())
                    if (!fungis.ContainsKey(fungi) || !foods.ContainsKey(food)) leeches.Remove((food, fungi));
                    else if ((foods[food] -= mods.LeechRate) <= 0)
                    {
                        foods.Remove(food);
                        Queue(BaseUnitDestroyType, new BaseUnitDestroyMsg { Key = food });
                    }
            foreach (var due in later.FindAll(e => e.tick <= Tick))
            {
                later.Remove(due);
                Queue(PowerupStateChangeType, due.msg, due.fungi);
            }
        }

        /// <summary>A grabbed powerup is held by the grabbing node; a used one travels along the new axon and engages where the client engages it.</summary>
        void OnSpawned(Player p, SpawnOptionsMsg msg)
        {
            var type = (SpawnOptions.SpawnTypes)msg.SpawnType;
            if (type == SpawnOptions.SpawnTypes.GrabPU)
                Queue(PowerupStateChangeType, new PowerupStateChangeMsg { Key = msg.TargetKey, NodeKey = msg.OriginKey, AxonKey = -1, State = (int)Powerup.PowerupState.Arrived }, p.FungiKey);
            if (type == SpawnOptions.SpawnTypes.GrabPU || msg.EngagedPowerupKey <= 0) return;
            Queue(PowerupStateChangeType, new PowerupStateChangeMsg { Key = msg.EngagedPowerupKey, NodeKey = -1, AxonKey = msg.NewAxonKey, State = (int)Powerup.PowerupState.Travelling }, p.FungiKey);
            int travel = Mathf.FloorToInt(Mathf.Max(1, Vector2.Distance(positions[msg.OriginKey], msg.WorldPos))) * mods.TravelUnitsPerUnit;
            later.Add((Tick + (travel + mods.PowerupTravelSpeed - 1) / mods.PowerupTravelSpeed, new PowerupStateChangeMsg
            {
                Key = msg.EngagedPowerupKey, NodeKey = type == SpawnOptions.SpawnTypes.Merge ? msg.TargetKey : msg.NewNodeKey, AxonKey = -1, State = (int)Powerup.PowerupState.Engaged, Position = msg.WorldPos
            }, p.FungiKey));
        }

        TerrainOptionsMsg Terrain()
        {
            // A plain disc: every terrain node far outside with a tiny weight.
            var nodes = new Vector3[TerrainData.TerrainSteps];
            for (int i = 0; i < nodes.Length; i++) nodes[i] = new Vector3(5000f + i, 5000f, 0.001f);
            return new TerrainOptionsMsg { Nodes = nodes, LowerTreshold = TerrainData.DefaultSymTreshold, CurrentRadius = radius, MaxRadius = 200f, AreaPerPlayer = 3000f };
        }

        Vector2 RandomPosition()
        {
            double angle = random.NextDouble() * Math.PI * 2, distance = Math.Sqrt(random.NextDouble()) * radius * 5 / 6;
            return new Vector2((float)(Math.Cos(angle) * distance), (float)(Math.Sin(angle) * distance));
        }

        NetworkConnection Conn(int connectionId)
        {
            foreach (var c in server.connections) if (c.connectionId == connectionId) return c;
            return null;
        }

        bool PlayerOf(NetworkConnection conn, out Player player)
        {
            foreach (var p in players.Values) if (p.Conn == conn) { player = p; return true; }
            player = null;
            return false;
        }

        /// <summary>Gives the queued message the next order and the current tick, keeps it for later joiners and sends it to every synced client.</summary>
        void Queue(short type, MessageBase msg, int fungi = -1, int controller = -1)
        {
            var queued = (IQueuedMessage)msg;
            queued.Order = order++;
            queued.Ticks = Tick;
            history.Add((type, msg, fungi, controller));
            foreach (var h in handshakes) if (h.Value.Synced) Conn(h.Key)?.Send(type, msg);
        }

        void Relay<T>(NetworkMessage m, Func<Player, T, bool> prepare = null, Action<Player, T> after = null) where T : MessageBase, IControllerEvent, new()
        {
            var msg = m.ReadMessage<T>();
            if (!PlayerOf(m.conn, out var p)) return;
            msg.ControllerKey = p.Key;
            if (prepare != null && !prepare(p, msg)) return;
            Queue(TypeOf(msg), msg, msg is ChangeColorMsg ? -1 : p.FungiKey, p.Key);
            after?.Invoke(p, msg);
        }

        static short TypeOf(MessageBase msg) => msg switch
        {
            SpawnFungiMsg => SpawnFungiType, SpawnOptionsMsg => SpawnOptionsType, KillFungiMsg => KillFungiType,
            InvertAxonMsg => InvertAxonType, DetachAxonMsg => DetachAxonType, UpgradeNodeRangeMsg => UpgradeNodeRangeType,
            BurstMsg => BurstType, AnchorMsg => AnchorType, _ => ChangeColorType
        };

        void DestroyFungiUnits(Player p)
        {
            int fungiKey = p.FungiKey;
            if (!fungis.TryGetValue(fungiKey, out var units)) return;
            fungis.Remove(fungiKey);
            p.FungiKey = -1;
            foreach (var key in units.Axons) Queue(BaseUnitDestroyType, new BaseUnitDestroyMsg { Key = key });
            foreach (var key in units.Nodes) Queue(BaseUnitDestroyType, new BaseUnitDestroyMsg { Key = key });
            history.RemoveAll(e => e.fungi == fungiKey || (e.msg is BaseUnitDestroyMsg d && (units.Nodes.Contains(d.Key) || units.Axons.Contains(d.Key))));
        }

        /// <summary>An empty LZF snapshot (no controllers, food or powerups), then the kept queued messages renumbered to end where the live ones go on, then the finish.</summary>
        void OnSyncRequest(NetworkMessage m)
        {
            if (!handshakes.TryGetValue(m.conn.connectionId, out var h)) return;
            var raw = new MemoryStream();
            using (var w = new BinaryWriter(raw)) { w.Write(0); w.Write(0); w.Write(0); }
            var data = CLZF2.Compress(raw.ToArray());
            int chunk = NetworkOptions.DefaultStateSyncMaxBytesPerMessage, first = order - history.Count;
            for (int start = 0; start < data.Length; start += chunk)
            {
                var payload = new byte[Math.Min(chunk, data.Length - start)];
                Array.Copy(data, start, payload, 0, payload.Length);
                m.conn.Send(SyncHandleType, new SyncHandleMsg { OrderIndex = first, Ticks = 0, TotalSize = data.Length, Payload = payload, IsPartial = data.Length > chunk, PayloadStart = start });
            }
            for (int i = 0; i < history.Count; i++)
            {
                ((IQueuedMessage)history[i].msg).Order = first + i;
                m.conn.Send(history[i].type, history[i].msg);
            }
            h.Synced = true;
            m.conn.Send(SyncFinishType, new SyncFinishMsg { Ticks = Tick });
        }

        void OnRequestController(NetworkMessage m)
        {
            var request = m.ReadMessage<Requests.ClientRequestOwnedControllerMsg>();
            if (!handshakes.TryGetValue(m.conn.connectionId, out var h) || PlayerOf(m.conn, out _)) return;
            int claim = h.Comp.ClientMigrated ? h.Comp.MigrateControllerKey : h.Comp.ClientRecovery ? h.Comp.RecoverControllerKey : -1;
            if (players.TryGetValue(claim, out var old) && old.Migrating)
            {
                old.Conn = m.conn;
                old.Migrating = false;
                Queue(NewRemoteControllerType, new NewRemoteControllerMsg { Key = old.Key, VerificationNumber = request.VerificationNumber, PlayerName = old.Name, ControllerColor = old.Color, IsMigrationClaim = true }, -1, old.Key);
                return;
            }
            var p = new Player { Key = nextControllerKey++, Name = string.IsNullOrEmpty(request.PlayerName) ? "Player" : request.PlayerName, Conn = m.conn };
            var palette = new[] { new Color(0.95f, 0.3f, 0.3f, 1f), new Color(0.3f, 0.8f, 0.4f, 1f), new Color(0.3f, 0.5f, 0.95f, 1f), new Color(0.95f, 0.8f, 0.2f, 1f), new Color(0.8f, 0.4f, 0.9f, 1f) };
            p.Color = palette[(p.Key - 1) % palette.Length];
            players[p.Key] = p;
            Queue(NewRemoteControllerType, new NewRemoteControllerMsg { Key = p.Key, VerificationNumber = request.VerificationNumber, PlayerName = p.Name, ControllerColor = p.Color }, -1, p.Key);
        }

        void OnAccessCommand(NetworkMessage m)
        {
            var command = m.ReadMessage<AccessCommand>().Command?.Trim() ?? string.Empty;
            string answer;
            if (command == "migrate" && PlayerOf(m.conn, out var p))
            {
                p.Migrating = true;
                m.conn.Send(WillMigrateMessageType, new WillMigrateMessage { MigrateId = "migrate-" + (++migrations), QueueName = "default" });
                answer = "Migrating to this server again";
            }
            else if (command == "drop" && PlayerOf(m.conn, out p))
            {
                // As a lost connection: the player stays, as for a migration, until its recovery claims it.
                p.Migrating = true;
                m.conn.Disconnect();
                return;
            }
            else if (command == "hof" && PlayerOf(m.conn, out p))
            {
                var hof = BackEnd.HallOfFame();
                m.conn.Send(EligableForHallOfFameType, new EligableForHallOfFameMessage { Name = p.Name, ControllerColor = p.Color });
                m.conn.Send(EnteredHallOfFameType, new EnteredHallOfFameMessage { Rank = hof.weekly.Count + 1, HofDataJSON = JsonUtility.ToJson(hof) });
                answer = "Entered the weekly hall of fame";
            }
            else answer = "Stand-in server: " + players.Count + " players, tick " + Tick + ". Commands: migrate, drop, hof";
            m.conn.Send(JSONDataType, new JSONData { Data = answer });
        }

        void OnDisconnect(NetworkMessage m)
        {
            handshakes.Remove(m.conn.connectionId);
            if (!PlayerOf(m.conn, out var p) || p.Migrating) return;
            if (p.FungiKey >= 0)
            {
                Queue(KillFungiType, new KillFungiMsg { ControllerKey = p.Key, FungiKey = p.FungiKey }, p.FungiKey, p.Key);
                DestroyFungiUnits(p);
            }
            players.Remove(p.Key);
            Queue(RemovedRemoteControllerType, new RemovedRemoteControllerMsg { Key = p.Key });
            history.RemoveAll(e => e.controller == p.Key || (e.msg is RemovedRemoteControllerMsg r && r.Key == p.Key));
        }
    }
}
