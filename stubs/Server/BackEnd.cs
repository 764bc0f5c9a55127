// Stand-in for the game's REST back end: /{prod|dev}/mono (play), /getregions and /halloffameget on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Monolith.GameLiftClientAPI;

namespace StandInServer
{
    public class BackEnd
    {
        static readonly JsonSerializerOptions json = new JsonSerializerOptions { IncludeFields = true };
        readonly HttpListener listener = new HttpListener();
        readonly int gamePort;
        int sessions;
        public int Port { get; }

        public BackEnd(int port, int gamePort)
        {
            this.gamePort = gamePort;
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            listener.BeginGetContext(OnContext, null);
        }

        public void Stop() => listener.Close();

        void OnContext(IAsyncResult result)
        {
            HttpListenerContext context;
            try { context = listener.EndGetContext(result); listener.BeginGetContext(OnContext, null); }
            catch (Exception) { return; }
            string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            string path = context.Request.Url.AbsolutePath.TrimEnd('/');
            object answer = null;
            if (path == "/prod/mono" || path == "/dev/mono") answer = Mono(body);
            else if (path == "/prod/getregions" || path == "/dev/getregions") answer = Regions();
            else if (path == "/prod/halloffameget" || path == "/dev/halloffameget") answer = HallOfFame();
            var bytes = Encoding.UTF8.GetBytes(answer == null ? "{\"message\":\"not found\"}" : JsonSerializer.Serialize(answer, answer.GetType(), json));
            context.Response.StatusCode = answer == null ? 404 : 200;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        object Mono(string body)
        {
            string function = null;
            try { function = JsonDocument.Parse(body).RootElement.GetProperty("Function").GetString(); } catch (Exception) { }
            if (function != "play") return new PlayGameResponse { Status = "ERROR", Message = "Unknown function: " + function };
            // Each play request gets a new player id but always the same game session on the
            // loopback address at gamePort with default network options, rather than a place on a
            // real game server.
            int n = System.Threading.Interlocked.Increment(ref sessions);
            return new PlayGameResponse
            {
                Status = "OK",
                Message = string.Empty,
                PlayerSession = new PlayerSession { IpAddress = "127.0.0.1", Port = gamePort, PlayerSessionId = "psess-" + n, PlayerId = "player-" + n, GameSessionId = "standin-1", Status = "ACTIVE" },
                NetworkOptions = new SerializableNetworkOptions
                {
                    DisconnectTimeout = NetworkOptions.DefaultDisconnectTimeout,
                    PingTimeout = NetworkOptions.DefaultPingTimeout,
                    FragmentSize = NetworkOptions.DefaultFragmentSize,
                    StateSyncMaxBytesPerMessage = NetworkOptions.DefaultStateSyncMaxBytesPerMessage,
                    PacketSize = NetworkOptions.DefaultPacketSize,
                    ResendTimeout = NetworkOptions.DefaultResendTimeout,
                    AllCostTimeout = NetworkOptions.DefaultAllCostTimeout,
                    AcksType = NetworkOptions.DefaultAcksType
                }
            };
        }

        /// <summary>
        /// Two fixed regions and, below, fixed hall-of-fame entries; nothing is looked up or
        /// stored.
        /// </summary>
        static object Regions() => new GetRegionsResponse
        {
            regions = new List<GetRegionsResponse.Region> { new GetRegionsResponse.Region { name = "local", offset = 0 }, new GetRegionsResponse.Region { name = "local-east", offset = 120 } }
        };

        internal static HallOfFameResponse HallOfFame() => new HallOfFameResponse
        {
            weekly = new List<HallOfFameEntry> { new HallOfFameEntry { name = "ann", score = 12000 }, new HallOfFameEntry { name = "bo", score = 8000 } },
            allTime = new List<HallOfFameEntry> { new HallOfFameEntry { name = "cy", score = 99000 } },
            message = "Stand-in hall of fame"
        };
    }
}
