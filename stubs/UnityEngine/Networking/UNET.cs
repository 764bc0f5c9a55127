// Stand-in for Unity's UNET high-level API (messages, ids, config, errors); the transport is in Transport.cs.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class MessageBase
    {
        public virtual void Serialize(NetworkWriter writer) { }
        public virtual void Deserialize(NetworkReader reader) { }
    }

    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    public class NetworkMessage
    {
        public short msgType;
        public NetworkConnection conn;
        public NetworkReader reader;

        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            var msg = new TMsg();
            msg.Deserialize(reader);
            return msg;
        }
    }

    public class MsgType
    {
        public const short Connect = 32;
        public const short Disconnect = 33;
        public const short Error = 34;
        public const short Highest = 47;
    }

    // Unity's numbers, for the values used here.
    public enum NetworkError { Ok = 0, WrongConnection = 2, BadMessage = 5, Timeout = 6, DNSFailure = 11 }

    public enum QosType { Reliable = 1, ReliableFragmented = 2 }

    public enum ConnectionAcksType { Acks32 = 1, Acks64 = 2, Acks96 = 3, Acks128 = 4 }

    /// <summary>Holds the values set on it; TCP needs none of them.</summary>
    public class ConnectionConfig
    {
        /// <summary>
        /// These fields start at zero here; Unity's ConnectionConfig constructor fills them with
        /// its defaults.
        /// </summary>
        public uint DisconnectTimeout, PingTimeout, AllCostTimeout, ResendTimeout;
        public ushort PacketSize, FragmentSize, MaxSentMessageQueueSize;
        public ConnectionAcksType AcksType;
        public List<QosType> Channels { get; } = new List<QosType>();

        public byte AddChannel(QosType value)
        {
            Channels.Add(value);
            // Past 256 channels the byte cast wraps the index here; Unity throws instead.
            return (byte)(Channels.Count - 1);
        }
    }
}

namespace UnityEngine.Networking.NetworkSystem
{
    public class ErrorMessage : MessageBase
    {
        public int errorCode;
        public override void Serialize(NetworkWriter writer) => writer.WritePackedUInt32((uint)errorCode);
        public override void Deserialize(NetworkReader reader) => errorCode = (int)reader.ReadPackedUInt32();
    }
}
