// Stand-in for UNET's NetworkConnection, NetworkClient and NetworkServerSimple over TCP on loopback.
// Frames are [int32 length][int16 msgType][payload]; background threads receive into queues and the
// handlers run on the main thread when the player loop pumps (a hidden MonoBehaviour) or Update() is called.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine.Networking.NetworkSystem;

namespace UnityEngine.Networking
{
    public class NetworkConnection
    {
        public int connectionId;
        public string address;
        public bool isConnected { get; internal set; }
        public NetworkError lastError { get; set; } = NetworkError.Ok;
        public float lastMessageTime;
        internal Dictionary<short, NetworkMessageDelegate> m_Handlers = new Dictionary<short, NetworkMessageDelegate>();
        internal TcpClient tcp;
        internal NetworkHost owner;
        readonly object sendLock = new object();

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler) => m_Handlers[msgType] = handler;
        public void UnregisterHandler(short msgType) => m_Handlers.Remove(msgType);

        public virtual bool Send(short msgType, MessageBase msg)
        {
            var writer = new NetworkWriter();
            msg.Serialize(writer);
            return SendBytes(msgType, writer.ToArray());
        }

        internal bool SendBytes(short msgType, byte[] payload)
        {
            if (!isConnected || tcp == null) return false;
            var frame = new byte[6 + payload.Length];
            BitConverter.TryWriteBytes(new Span<byte>(frame, 0, 4), payload.Length + 2);
            BitConverter.TryWriteBytes(new Span<byte>(frame, 4, 2), msgType);
            Buffer.BlockCopy(payload, 0, frame, 6, payload.Length);
            try
            {
                lock (sendLock) tcp.GetStream().Write(frame, 0, frame.Length);
                return true;
            }
            catch (Exception)
            {
                lastError = NetworkError.WrongConnection;
                return false;
            }
        }

        internal volatile bool closedLocally;

        public virtual void Disconnect()
        {
            closedLocally = true;
            isConnected = false;
            try { tcp?.Close(); } catch (Exception) { }
        }

        internal void StartReceiving()
        {
            var thread = new Thread(ReceiveLoop) { IsBackground = true, Name = "UNET receive " + connectionId };
            thread.Start();
        }

        void ReceiveLoop()
        {
            NetworkError error = NetworkError.Ok;
            try
            {
                var stream = tcp.GetStream();
                var header = new byte[4];
                while (true)
                {
                    if (!ReadFully(stream, header, 4)) break;
                    int length = BitConverter.ToInt32(header, 0);
                    if (length < 2 || length > 64 * 1024 * 1024) { error = NetworkError.BadMessage; break; }
                    var body = new byte[length];
                    if (!ReadFully(stream, body, length)) break;
                    owner.events.Enqueue(new NetworkHost.Event { conn = this, msgType = BitConverter.ToInt16(body, 0), payload = body });
                }
            }
            catch (Exception) { error = closedLocally ? NetworkError.Ok : NetworkError.Timeout; }
            owner.events.Enqueue(new NetworkHost.Event { conn = this, msgType = MsgType.Disconnect, error = error });
        }

        static bool ReadFully(Stream stream, byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0) return false;
                read += n;
            }
            return true;
        }
    }

    /// <summary>What NetworkClient and NetworkServerSimple share: the handler table, the event queue and the pump.</summary>
    public abstract class NetworkHost
    {
        internal struct Event { public NetworkConnection conn; public short msgType; public byte[] payload; public NetworkError error; }
        internal readonly ConcurrentQueue<Event> events = new ConcurrentQueue<Event>();
        protected Dictionary<short, NetworkMessageDelegate> m_Handlers = new Dictionary<short, NetworkMessageDelegate>();
        protected bool active = true;
        static readonly List<NetworkHost> live = new List<NetworkHost>();

        public Dictionary<short, NetworkMessageDelegate> handlers => m_Handlers;
        public void RegisterHandler(short msgType, NetworkMessageDelegate handler) => m_Handlers[msgType] = handler;
        public void UnregisterHandler(short msgType) => m_Handlers.Remove(msgType);

        protected NetworkHost()
        {
            lock (live) live.Add(this);
            NetworkPump.Ensure();
        }

        protected void Retire()
        {
            active = false;
            lock (live) live.Remove(this);
        }

        /// <summary>Runs every live client and server's queued messages; called by the pump each frame.</summary>
        internal static void PumpAll()
        {
            NetworkHost[] hosts;
            lock (live) hosts = live.ToArray();
            foreach (var h in hosts) h.Pump();
        }

        protected void Pump()
        {
            while (active && events.TryDequeue(out var e))
            {
                e.conn.lastMessageTime = Time.realtimeSinceStartup;
                if (e.msgType == MsgType.Connect && e.payload == null) { if (!e.conn.closedLocally) { e.conn.isConnected = true; OnConnectedEvent(e.conn); } }
                else if (e.msgType == MsgType.Disconnect && e.payload == null) { OnDisconnectedEvent(e.conn, e.error); }
                else OnDataEvent(e.conn, e.msgType, new NetworkReader(e.payload));
            }
        }

        protected abstract void OnConnectedEvent(NetworkConnection conn);
        protected abstract void OnDisconnectedEvent(NetworkConnection conn, NetworkError error);

        protected virtual void OnDataEvent(NetworkConnection conn, short msgType, NetworkReader reader)
        {
            reader.ReadInt16();
            if (!Dispatch(conn, msgType, reader))
                Debug.LogWarning("Unknown message ID " + msgType + " connId:" + conn.connectionId);
        }

        protected bool Dispatch(NetworkConnection conn, short msgType, NetworkReader reader)
        {
            if (!m_Handlers.TryGetValue(msgType, out var handler)) return false;
            handler(new NetworkMessage { msgType = msgType, conn = conn, reader = reader });
            return true;
        }
    }

    /// <summary>Hidden object whose Update pumps every live client and server.</summary>
    internal class NetworkPump : MonoBehaviour
    {
        static NetworkPump instance;

        internal static void Ensure()
        {
            if (instance != null) return;
            var go = new GameObject("UNET pump");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<NetworkPump>();
        }

        /// <summary>
        /// Because this drains every live host each frame, a NetworkServerSimple's queued events
        /// run even if its Update is never called, whereas in UNET a NetworkServerSimple handles
        /// nothing until Update is called.
        /// </summary>
        void Update() => NetworkHost.PumpAll();
    }

    public class NetworkClient : NetworkHost
    {
        NetworkConnection m_Connection;
        public NetworkConnection connection => m_Connection;
        public string serverIp { get; private set; } = string.Empty;
        public int hostPort { get; private set; }

        /// <summary>TCP needs none of the config.</summary>
        public bool Configure(ConnectionConfig config, int maxConnections) => true;

        public void Connect(string serverIp, int serverPort)
        {
            this.serverIp = serverIp;
            var conn = new NetworkConnection { connectionId = 1, address = serverIp, owner = this, m_Handlers = m_Handlers };
            m_Connection?.Disconnect();
            m_Connection = conn;
            var tcp = new TcpClient { NoDelay = true };
            conn.tcp = tcp;
            tcp.ConnectAsync(serverIp, serverPort).ContinueWith(t =>
            {
                if (t.IsFaulted || !tcp.Connected)
                {
                    var se = t.Exception?.GetBaseException() as SocketException;
                    var error = se != null && se.SocketErrorCode == SocketError.HostNotFound ? NetworkError.DNSFailure : NetworkError.Timeout;
                    tcp.Close();
                    events.Enqueue(new Event { conn = conn, msgType = MsgType.Disconnect, error = error });
                    return;
                }
                hostPort = ((IPEndPoint)tcp.Client.LocalEndPoint).Port;
                events.Enqueue(new Event { conn = conn, msgType = MsgType.Connect });
                conn.StartReceiving();
            });
        }

        public bool Send(short msgType, MessageBase msg)
        {
            // Returns false silently when there is no connected link, where UNET's NetworkClient
            // also logs an error.
            if (m_Connection == null || !m_Connection.isConnected) return false;
            return m_Connection.Send(msgType, msg);
        }

        /// <summary>Closes the link; the own Disconnect handler is not raised for a local disconnect.</summary>
        public void Disconnect()
        {
            m_Connection?.Disconnect();
            while (events.TryDequeue(out _)) { }
        }

        public void Shutdown()
        {
            Disconnect();
            Retire();
        }

        protected override void OnConnectedEvent(NetworkConnection conn)
        {
            if (conn != m_Connection) return;
            Dispatch(conn, MsgType.Connect, new NetworkReader());
        }

        protected override void OnDisconnectedEvent(NetworkConnection conn, NetworkError error)
        {
            if (conn != m_Connection || conn.closedLocally) return;
            conn.isConnected = false;
            conn.lastError = error;
            if (error == NetworkError.BadMessage)
            {
                var w = new NetworkWriter();
                new ErrorMessage { errorCode = (int)error }.Serialize(w);
                Dispatch(conn, MsgType.Error, new NetworkReader(w.ToArray()));
                if (!active) return;
            }
            Dispatch(conn, MsgType.Disconnect, new NetworkReader());
        }

        protected override void OnDataEvent(NetworkConnection conn, short msgType, NetworkReader reader)
        {
            if (conn != m_Connection || !conn.isConnected) return;
            base.OnDataEvent(conn, msgType, reader);
        }
    }

    public class NetworkServerSimple : NetworkHost
    {
        TcpListener listener;
        readonly List<NetworkConnection> m_Connections = new List<NetworkConnection>();
        int nextConnectionId = 1;

        public int listenPort { get; private set; }
        public ReadOnlyCollection<NetworkConnection> connections => m_Connections.AsReadOnly();

        /// <summary>Listens on 127.0.0.1; port 0 takes a free port (see listenPort).</summary>
        public bool Listen(int serverListenPort)
        {
            try
            {
                // Binds only the loopback address, so other machines cannot connect, whereas
                // UNET's Listen(int) opens the port on every interface.
                listener = new TcpListener(IPAddress.Loopback, serverListenPort);
                listener.Start();
                listenPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            }
            catch (SocketException e)
            {
                Debug.LogError("NetworkServerSimple: cannot listen on " + serverListenPort + ": " + e.Message);
                return false;
            }
            var thread = new Thread(AcceptLoop) { IsBackground = true, Name = "UNET accept" };
            thread.Start();
            return true;
        }

        void AcceptLoop()
        {
            var l = listener;
            while (active)
            {
                TcpClient tcp;
                try { tcp = l.AcceptTcpClient(); }
                catch (Exception) { return; }
                tcp.NoDelay = true;
                var conn = new NetworkConnection { tcp = tcp, owner = this, address = ((IPEndPoint)tcp.Client.RemoteEndPoint).Address.ToString() };
                events.Enqueue(new Event { conn = conn, msgType = MsgType.Connect });
            }
        }

        /// <summary>Runs the queued connects, messages and disconnects on the calling thread.</summary>
        public void Update() => Pump();

        protected override void OnConnectedEvent(NetworkConnection conn)
        {
            conn.connectionId = nextConnectionId++;
            conn.m_Handlers = m_Handlers;
            m_Connections.Add(conn);
            conn.StartReceiving();
            OnConnected(conn);
        }

        protected override void OnDisconnectedEvent(NetworkConnection conn, NetworkError error)
        {
            if (!m_Connections.Remove(conn)) return;
            conn.isConnected = false;
            conn.lastError = error;
            if (error != NetworkError.Ok) OnDataError(conn, (byte)error);
            OnDisconnected(conn);
        }

        protected override void OnDataEvent(NetworkConnection conn, short msgType, NetworkReader reader)
        {
            if (!m_Connections.Contains(conn)) return;
            reader.ReadInt16();
            OnData(conn, msgType, reader);
        }

        public virtual void OnConnected(NetworkConnection conn) => Dispatch(conn, MsgType.Connect, new NetworkReader());
        public virtual void OnDisconnected(NetworkConnection conn) => Dispatch(conn, MsgType.Disconnect, new NetworkReader());

        public virtual void OnData(NetworkConnection conn, short msgType, NetworkReader reader)
        {
            if (!Dispatch(conn, msgType, reader))
                Debug.LogWarning("NetworkServerSimple: unknown message ID " + msgType + " connId:" + conn.connectionId);
        }

        public virtual void OnDataError(NetworkConnection conn, byte error)
        {
            Debug.LogError("NetworkServerSimple data error " + (NetworkError)error + " on connection " + conn.connectionId);
        }

        public virtual void OnConnectError(int connectionId, byte error)
        {
            Debug.LogError("NetworkServerSimple connect error " + (NetworkError)error + " on connection " + connectionId);
        }

        public void DisconnectAllConnections()
        {
            foreach (var c in m_Connections.ToArray()) c.Disconnect();
        }

        public void Stop()
        {
            Retire();
            try { listener?.Stop(); } catch (Exception) { }
            DisconnectAllConnections();
            m_Connections.Clear();
        }
    }
}
