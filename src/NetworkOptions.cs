/*
 * Holds transport settings that start from the constant defaults and can be replaced by a
 * serialized copy. GetConfig builds a ConnectionConfig from them with a reliable channel and a
 * reliable fragmented channel.
 */
using UnityEngine;
using UnityEngine.Networking;

public class NetworkOptions
{
    /// <summary>
    /// Matches the second channel added in GetConfig, since channel ids follow the order of
    /// AddChannel calls, with 0 as the reliable channel.
    /// </summary>
    public const int FragmentedChannel = 1;

    public const uint DefaultDisconnectTimeout = 5000;

    public const uint DefaultPingTimeout = 2000;

    public const ushort DefaultFragmentSize = 900;

    public const int DefaultStateSyncMaxBytesPerMessage = 4500;

    public const ushort DefaultPacketSize = 1440;

    public const uint DefaultResendTimeout = 2500;

    public const uint DefaultAllCostTimeout = 200;

    /// <summary>
    /// The int form of Acks128, which the AcksType field defaults to.
    /// </summary>
    public const int DefaultAcksType = 128;

    public readonly uint DisconnectTimeout = DefaultDisconnectTimeout;

    public readonly uint PingTimeout = DefaultPingTimeout;

    public readonly ushort FragmentSize = DefaultFragmentSize;

    public readonly int StateSyncMaxBytesPerMessage = DefaultStateSyncMaxBytesPerMessage;

    public readonly ushort PacketSize = DefaultPacketSize;

    public readonly uint ResendTimeout = DefaultResendTimeout;

    public readonly uint AllCostTimeout = DefaultAllCostTimeout;

    public readonly ConnectionAcksType AcksType = ConnectionAcksType.Acks128;

    public NetworkOptions()
    {
    }

    public NetworkOptions(SerializableNetworkOptions options)
    {
        // A null argument leaves every field at its default.
        if (options == null)
        {
            Debug.LogWarning("No NetworkOptions provided, using defaults");
            return;
        }

        // Fields are copied as given, so a field left at 0 in the serialized copy replaces its
        // default with 0.
        DisconnectTimeout = options.DisconnectTimeout; 

        PingTimeout = options.PingTimeout; 

        PacketSize = options.PacketSize; 

        FragmentSize = options.FragmentSize; 

        StateSyncMaxBytesPerMessage = options.StateSyncMaxBytesPerMessage; 

        AllCostTimeout = options.AllCostTimeout; 

        ResendTimeout = options.ResendTimeout; 

        AcksType = ParseAcks(options.AcksType);
    }


    public ConnectionConfig GetConfig()
    {
        // The send queue size of 1024 is fixed here and cannot be changed through options.
        ConnectionConfig config = new ConnectionConfig
        {

            DisconnectTimeout = DisconnectTimeout,
            PingTimeout = PingTimeout,
            PacketSize = PacketSize,
            FragmentSize = FragmentSize,
            AllCostTimeout = AllCostTimeout,
            ResendTimeout = ResendTimeout,
            AcksType = AcksType,
            MaxSentMessageQueueSize = 1024
        };

        config.AddChannel(QosType.Reliable);
        config.AddChannel(QosType.ReliableFragmented);

        return config;
    }

    public static ConnectionAcksType ParseAcks(int acks)
    {
        switch (acks)
        {
            case 32:
                return ConnectionAcksType.Acks32;

            case 64:
                return ConnectionAcksType.Acks64;

            case 96:
                return ConnectionAcksType.Acks96;

            case 128:
                return ConnectionAcksType.Acks128;
        }

        // Anything but 32, 64, 96 or 128 falls back to Acks96, not the 128 default; a serialized 0
        // gives Acks96.
        return ConnectionAcksType.Acks96;
    }
}
