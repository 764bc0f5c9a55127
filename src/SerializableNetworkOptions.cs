/*
 * Serializable mirror of the NetworkOptions fields, keeping the acks type as a plain int that
 * NetworkOptions.ParseAcks maps to the enum.
 */
using System;
using UnityEngine.Networking;

[Serializable]
public class SerializableNetworkOptions
{
    public uint DisconnectTimeout;

    public uint PingTimeout;

    public ushort FragmentSize;

    public int StateSyncMaxBytesPerMessage;

    public ushort PacketSize;

    public uint ResendTimeout;

    public uint AllCostTimeout;

    public int AcksType;
}
