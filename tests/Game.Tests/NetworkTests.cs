// Tests of the network part: message serialization, the play request over HTTP, and a session against the stand-in server.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Monolith.GameLiftClientAPI;
using Network;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

[Collection("PlayerLoop")]
public class NetworkTests
{
    /// <summary>Runs frames of 1/60 s (real time passing too, for the sockets) until the condition holds or 15 s have passed.</summary>
    static void RunUntil(Func<bool> condition)
    {
        // The deadline is wall-clock time, since socket traffic runs in real time.
        var end = DateTime.UtcNow.AddSeconds(15);
        while (!condition() && DateTime.UtcNow < end)
        {
            PlayerLoop.RunFrame(1f / 60f);
            // A short sleep gives the socket threads time between frames.
            Thread.Sleep(2);
        }
        // Checked once more so a timeout fails with a message.
        Assert.True(condition(), "timed out");
    }

    static NetworkClientSession Connect(StandInServer.GameServer server, bool polishedUI = true, string accessKey = null)
    {
        NetworkClientSession.NetworkClientSessionConnectResult result = null;
        // The callback fires once the connect attempt ends, with or without an error; -1 for both
        // keys asks for neither migration nor recovery.
        NetworkClientSession.CreateAndConnect(new GameSessionWrapperArguments
        {
            ip = "127.0.0.1",
            port = server.Port,
            NetworkOptions = new SerializableNetworkOptions { StateSyncMaxBytesPerMessage = 4500, DisconnectTimeout = 5000, AcksType = 128 },
            initialPreferredPlayerName = "ann",
            UsePolishedUI = polishedUI,
            AccessKey = accessKey,
            MigrateControllerKey = -1,
            RecoverControllerKey = -1
        }, r => result = r);
        RunUntil(() => result != null);
        // On failure the session's error string becomes the assert message.
        Assert.False(result.HasError, result.ErrorString);
        return result.ClientSession;
    }

    [Fact]
    public void PlayRequest_IsSentToGameApiUrlAndItsAnswerParsed()
    {
        // Clears the state left by earlier tests before the request is sent.
        PlayerLoop.Reset();
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        // The probe only finds a free loopback port; it is stopped so the HttpListener can bind
        // it.
        probe.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        string path = null, body = null;
        // Handles a single request: records its path and body and answers with a fixed JSON reply.
        listener.BeginGetContext(ar =>
        {
            var context = listener.EndGetContext(ar);
            path = context.Request.Url.AbsolutePath;
            body = new StreamReader(context.Request.InputStream).ReadToEnd();
            var answer = Encoding.UTF8.GetBytes("{\"Status\":\"OK\",\"PlayerSession\":{\"IpAddress\":\"127.0.0.1\",\"Port\":7777},\"NetworkOptions\":{\"DisconnectTimeout\":5000,\"AcksType\":64}}");
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }, null);
        // PlayRequest reads the API address from this variable, so the request goes to the local
        // listener.
        Environment.SetEnvironmentVariable("GAME_API_URL", "http://127.0.0.1:" + port);

        PlayGameResponse response = null;
        string error = null;
        new PlayRequest { Params = new PlayRequest.PlayGameParams { QueueName = "eu" } }.Send(e => error = e, r => response = r);
        RunUntil(() => response != null || error != null);

        Assert.Null(error);
        Assert.EndsWith("/mono", path);
        Assert.Contains("\"Function\":\"play\"", body);
        Assert.Contains("\"QueueName\":\"eu\"", body);
        Assert.Equal("OK", response.Status);
        Assert.Equal(7777, response.PlayerSession.Port);
        // The "AcksType": 64 in the reply maps to Acks64 through NetworkOptions.
        Assert.Equal(ConnectionAcksType.Acks64, new NetworkOptions(response.NetworkOptions).AcksType);
    }

    [Fact]
    public void ClientSession_ConnectsToTheStandInServerAndGetsItsOwnControllerAndFungi()
    {
        // Sets up the client scene that a session needs.
        TestScene.Client();
        var server = new StandInServer.GameServer(0);
        try
        {
            var session = Connect(server);
            Assert.Equal(NetworkClientSession.SessionState.Ready, session.ClientState);
            var mine = Assert.IsType<RemoteClientPlayerController>(session.Controllers[session.MyControllerKey]);
            Assert.Equal("ann", mine.PlayerName);
            // The world sync has arrived by then: some food is already known.
            Assert.True(session.UnitManager.AllFood.Count > 0);
            // Its Start asks the server for a fungi; the fungi exists once the echo comes back.
            RunUntil(() => mine.Fungi != null);
        }
        finally { server.Stop(); PlayerLoop.Reset(); }
    }

    [Fact]
    public void ClientSession_WhoseServerClosesAfterTheMods_FailsAndGivesBackTheFixedStep()
    {
        TestScene.Client();
        // A server that answers the handshake up to the mods, then closes the connection.
        var server = new NetworkServerSimple();
        // This server answers the compatibility check, then sends the mods and drops the
        // connection when the client asks for them.
        server.RegisterHandler(Bidirectional.CompatibilityType, m => m.conn.Send(Bidirectional.CompatibilityType, new Bidirectional.CompatibilityMessage { CompVersion = 22 }));
        server.RegisterHandler(Requests.ClientModsRequestType, m => { m.conn.Send(Commands.ModOptionsType, new Commands.ModOptionsMsg()); m.conn.Disconnect(); });
        // Port 0 lets the system pick a free port, read back from listenPort.
        Assert.True(server.Listen(0));
        try
        {
            NetworkClientSession.NetworkClientSessionConnectResult result = null;
            NetworkClientSession.CreateAndConnect(new GameSessionWrapperArguments
            {
                ip = "127.0.0.1", port = server.listenPort, initialPreferredPlayerName = "ann", MigrateControllerKey = -1, RecoverControllerKey = -1,
                NetworkOptions = new SerializableNetworkOptions { StateSyncMaxBytesPerMessage = 4500, DisconnectTimeout = 5000, AcksType = 128 }
            }, r => result = r);
            RunUntil(() => result != null);
            // One more frame so the failed session finishes its cleanup before the fixed step is
            // checked.
            PlayerLoop.RunFrame(1f / 60f);

            Assert.True(result.HasError);
            // The failed connect leaves the fixed time step at 0.02 s.
            Assert.Equal(0.02f, Time.fixedDeltaTime);
        }
        finally { server.Stop(); PlayerLoop.Reset(); }
    }

    /// <summary>Types a line into the developer build's chat: Return opens the input line, Return again sends what was typed.</summary>
    static void TypeInChat(string line)
    {
        var chat = UnityEngine.Object.FindObjectOfType<UI.SimpleChat>();
        Input.SetKey(KeyCode.Return, true);
        PlayerLoop.RunFrame(1f / 60f);
        Input.SetKey(KeyCode.Return, false);
        // The typed text is written straight into the chat's private field between the two Return
        // presses, instead of simulating keys.
        typeof(UI.SimpleChat).GetField("message", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(chat, line);
        Input.SetKey(KeyCode.Return, true);
        PlayerLoop.RunFrame(1f / 60f);
        Input.SetKey(KeyCode.Return, false);
    }

    [Fact]
    public void DeveloperChat_AnswersConsoleCommands_AndSendsServerCommandsAsAccessCommands()
    {
        TestScene.Client();
        var server = new StandInServer.GameServer(0);
        var said = new System.Collections.Generic.List<string>();
        Action<string> listen = said.Add;
        // Console messages are collected and the listener removed in finally, so later tests are
        // unaffected.
        Console.OnConsoleMessage += listen;
        try
        {
            // Offline, the local controller's chat is the console alone.
            var local = Session.Create(TestScene.OpenPreset());
            local.AddController(FungiLocalInputController.Create("ann", Color.red, local, local.NewControllerKey));
            PlayerLoop.RunFrame(1f / 60f);
            TypeInChat("/units?");
            // Offline, the answer to "/units?" reports one node, the new local fungi's root.
            Assert.Contains(said, m => m.Contains("units?: ") && m.Contains("1 nodes"));
            UnityEngine.Object.Destroy(local.gameObject);
            // The offline session is destroyed and a frame run before going online.
            PlayerLoop.RunFrame(1f / 60f);

            // Online, in the developer build, "s/" goes to the server as an access command, which answers.
            var session = Connect(server, false, "key");
            var logged = new System.Collections.Generic.List<string>();
            session.Client.OnLog += (m, t) => logged.Add(m);
            TypeInChat("s/status");
            RunUntil(() => logged.Any(m => m.Contains("Stand-in server:")));
        }
        finally { Console.OnConsoleMessage -= listen; server.Stop(); PlayerLoop.Reset(); }
    }

    [Fact]
    public void RemoteController_AppliesTheActionTheServerRelays()
    {
        TestScene.Client();
        var server = new StandInServer.GameServer(0);
        try
        {
            var session = Connect(server);
            // A second player, speaking the protocol by hand: join, claim a controller, spawn.
            var other = new NetworkClient();
            int otherKey = -1;
            // Each handler sends the next message of the handshake: connect, then compatibility,
            // then sync, then a controller request with verification number 77.
            other.RegisterHandler(MsgType.Connect, m => other.Send(Bidirectional.CompatibilityType, new Bidirectional.CompatibilityMessage { CompVersion = 22 }));
            other.RegisterHandler(Bidirectional.CompatibilityType, m => other.Send(Requests.ClientSyncRequestType, new Requests.ClientSyncRequestMsg()));
            other.RegisterHandler(Commands.SyncFinishType, m => other.Send(Requests.ClientRequestOwnedControllerType, new Requests.ClientRequestOwnedControllerMsg { VerificationNumber = 77, PlayerName = "bo" }));
            other.RegisterHandler(Commands.NewRemoteControllerType, m =>
            {
                var msg = m.ReadMessage<Commands.NewRemoteControllerMsg>();
                // NewRemoteController messages also arrive for other players' controllers; only
                // the one carrying 77 is this client's.
                if (msg.VerificationNumber != 77) return;
                otherKey = msg.Key;
                // A colour change before the first spawn is taken too.
                other.Send(Bidirectional.ChangeColorType, new Bidirectional.ChangeColorMsg { Red = 10, Green = 20, Blue = 30 });
                other.Send(Bidirectional.SpawnFungiType, new Bidirectional.SpawnFungiMsg { WorldPos = new Vector2(5, 5), Energy = 1000, Color = Color.blue });
            });
            other.Connect("127.0.0.1", server.Port);

            // Waits until the first session also knows the second player's controller and its
            // fungi.
            RunUntil(() => otherKey >= 0 && session.Controllers.ContainsKey(otherKey) && session.Controllers[otherKey].Fungi != null);
            var remote = Assert.IsType<RemoteClientController>(session.Controllers[otherKey]);
            Assert.Equal("bo", remote.PlayerName);
            Assert.Equal(new Vector2(5, 5), remote.Fungi.Nodes[0].Position);
            Assert.Equal(new Color32(10, 20, 30, 255), (Color32)remote.ControllerColor);

            other.Shutdown();
            // When the second client shuts down, its controller leaves the first session.
            RunUntil(() => !session.Controllers.ContainsKey(otherKey));
        }
        finally { server.Stop(); PlayerLoop.Reset(); }
    }
    [Fact]
    public void StandInServer_InTheSmallArena_EmptiesLeechedFood_MovesPowerups_Detaches()
    {
        TestScene.Client();
        // The arena preset file is found relative to the test output directory.
        var server = new StandInServer.GameServer(0, ModPreset.OpenCustomFile(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/Server/SmallArena.json")));
        try
        {
            var session = Connect(server);
            var mine = (RemoteClientPlayerController)session.Controllers[session.MyControllerKey];
            RunUntil(() => mine.Fungi != null);
            Assert.True(session.Mods.AllowDetach);
            var units = session.UnitManager;
            var root = mine.Fungi.Nodes[0];
            // Builds spawn options from the root by hand, with a fixed energy of 50 in all and 25
            // for the new node; a missing target gives key 0 and energy 0.
            SpawnOptions Options(SpawnOptions.SpawnTypes type, EnergyUnit target, Vector2 at, int powerup = -1) => new SpawnOptions
            {
                FungiKey = mine.Fungi.Key, SpawnType = type, OriginKey = root.Key, OriginPureEnergy = root._pureEnergy, TotalPureEnergy = 50,
                NewPureNodeEnergy = 25, TargetKey = target?.Key ?? 0, TargetUnitPureEnergy = target?.Energy ?? 0, WorldPos = at, EngagedPowerupKey = powerup
            };

            // The server empties a leeched food and destroys it; the node leeching it stops leeching.
            var food = units.AllFood.Values.OrderBy(f => f.Energy).First();
            mine.RequestSpawnOptions(Options(SpawnOptions.SpawnTypes.Leech, food, food.Position));
            // The leech node is the second node; the food leaves AllFood once the server empties
            // it.
            RunUntil(() => mine.Fungi.Nodes.Count == 2 && !units.AllFood.ContainsKey(food.Key));
            Assert.False(mine.Fungi.Nodes[1].IsLeeching);

            // A grabbed powerup is held; used in a spawn, it travels along the new axon and engages on the new node.
            var powerup = units.AllPowerups.Values.First();
            mine.RequestSpawnOptions(Options(SpawnOptions.SpawnTypes.GrabPU, powerup, powerup.Position));
            RunUntil(() => root.HoldingPowerup == powerup && root.HoldingPowerupType == powerup.PowerupType);
            mine.RequestSpawnOptions(Options(SpawnOptions.SpawnTypes.New, null, root.Position + new Vector2(0, 3), powerup.Key));
            // The new node is the third of the fungi; the powerup first travels along the axon
            // into it, then engages there.
            RunUntil(() => powerup.State == Powerup.PowerupState.Travelling && powerup.CurrentAxon.To == mine.Fungi.Nodes[2]);
            RunUntil(() => powerup.State == Powerup.PowerupState.Engaged && powerup.CurrentNode == mine.Fungi.Nodes[2]);

            // A detached axon is destroyed.
            var axon = powerup.CurrentNode.Axons[0];
            Assert.True(mine.RequestDetachAxon(axon));
            RunUntil(() => !units.AllAxons.ContainsKey(axon.Key));
        }
        finally { server.Stop(); PlayerLoop.Reset(); }
    }

    static object SampleValue(Type t, System.Random rnd)
    {
        // Next's upper bound is exclusive, so int.MaxValue itself is never produced.
        if (t == typeof(int)) return rnd.Next(int.MinValue, int.MaxValue);
        if (t == typeof(byte)) return (byte)rnd.Next(256);
        if (t == typeof(bool)) return rnd.Next(2) == 1;
        if (t == typeof(float)) return (float)rnd.NextDouble() * 1000f - 500f;
        // The non-ASCII letter makes the round trip cover characters outside ASCII.
        if (t == typeof(string)) return "näme " + rnd.Next();
        if (t == typeof(Vector2)) return new Vector2(rnd.Next(-99, 99) * 0.5f, rnd.Next(-99, 99) * 0.25f);
        if (t == typeof(Vector3)) return new Vector3(rnd.Next(-99, 99), rnd.Next(-99, 99), rnd.Next(1, 9) * 0.125f);
        if (t == typeof(Color)) return new Color(rnd.Next(256) / 255f, rnd.Next(256) / 255f, rnd.Next(256) / 255f, 1f);
        if (t.IsArray)
        {
            // Arrays have 1 to 69 elements, each filled by recursion on the element type.
            var array = Array.CreateInstance(t.GetElementType(), rnd.Next(1, 70));
            for (int i = 0; i < array.Length; i++) array.SetValue(SampleValue(t.GetElementType(), rnd), i);
            return array;
        }
        // An unknown field type fails the test, so a message with a new field type must be added
        // here.
        throw new NotSupportedException(t.Name);
    }

    [Fact]
    public void EveryMessageClass_ReadsBackWhatItWrote()
    {
        // A fixed seed gives the same sample values on every run.
        var rnd = new System.Random(3);
        var types = typeof(Commands).Assembly.GetTypes()
            .Where(t => t.IsSubclassOf(typeof(MessageBase)) && t.Namespace == "Network" && t.GetConstructor(Type.EmptyTypes) != null).ToList();
        // Guards against the reflection query silently finding few or no message classes.
        Assert.True(types.Count >= 35, "message classes found: " + types.Count);
        foreach (var type in types)
        {
            var fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance);
            var sent = (MessageBase)Activator.CreateInstance(type);
            foreach (var f in fields) f.SetValue(sent, SampleValue(f.FieldType, rnd));
            var writer = new NetworkWriter();
            sent.Serialize(writer);
            var bytes = writer.ToArray();
            var reader = new NetworkReader(bytes);
            var received = (MessageBase)Activator.CreateInstance(type);
            received.Deserialize(reader);
            // Reading must consume exactly what was written, no more and no less.
            Assert.True(reader.Position == bytes.Length, type.Name + " left bytes unread");
            foreach (var f in fields)
            {
                object a = f.GetValue(sent), b = f.GetValue(received);
                // Arrays compare element by element, since Equals on arrays only compares
                // references.
                if (a is IEnumerable ea && !(a is string)) Assert.True(ea.Cast<object>().SequenceEqual(((IEnumerable)b).Cast<object>()), type.Name + "." + f.Name);
                else Assert.True(Equals(a, b), type.Name + "." + f.Name + ": " + a + " != " + b);
            }
        }
    }
}
