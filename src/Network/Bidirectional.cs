/*
 * Defines the message type numbers, a protocol version and the message classes that are written to
 * and read from UNet network streams. Each class overrides Serialize and Deserialize, and
 * Deserialize must read exactly the fields Serialize writes, in the same order and encoding, or
 * every later field is misread. The gameplay messages share one shape: an order number, a
 * controller key and a tick count come first, then the action's own data. Those messages also
 * implement Invoke, which hands the message to the matching method on an ICanHandleQueuedMessage,
 * so a queue of mixed messages can dispatch each one without type checks.
 */
using UnityEngine.Networking;


namespace Network
{
    public static partial class Bidirectional
    {
        /// <summary>
        /// Sent inside CompatibilityMessage as CompVersion; both compatibility checks require an
        /// exact match, so peers built with different values reject each other.
        /// </summary>
        public const int NetworkCompatibilityVersion = 22;
        /// <summary>
        /// Message type numbers; sender and receiver must use the same value for each class, since
        /// the number is what selects the handler on the receiving side. They are not declared in
        /// numeric order: KillFungiType (2005) sits among the 2010s.
        /// </summary>
        public const short CompatibilityType = 1999;
        public const short ChatMessageType = 2000;

        public const short SpawnFungiType = 2004;
        public const short SpawnOptionsType = 2006;

        public const short InvertAxonType = 2010;
        public const short UpgradeNodeRangeType = 2011;
        public const short DetachAxonType = 2012;
        public const short BurstType = 2013;
        public const short AnchorType = 2014;
        public const short KillFungiType = 2005;

        public const short ChangeColorType = 2057;


        /// <summary>
        /// Handshake payload: session, server, room, queue and protocol strings, two flag-and-key
        /// pairs for migration and recovery, and the version number compared with
        /// NetworkCompatibilityVersion.
        /// </summary>
        public class CompatibilityMessage : MessageBase
        {
            public bool ClientMigrated = false;
            public int MigrateControllerKey = 0;
            public bool ClientRecovery = false;
            /// <summary>
            /// Defaults to -1; the unchecked cast in Serialize sends it as 4294967295, the longest
            /// packed form, and the int cast in Deserialize turns it back into -1.
            /// </summary>
            public int RecoverControllerKey = -1;
            /// <summary>
            /// The strings start empty rather than null, so a freshly built message serializes
            /// empty strings for any field left unset.
            /// </summary>
            public string PlayerSessionID = string.Empty;
            public string ServerID = string.Empty;
            public string RoomId = string.Empty;
            public string QueueName = string.Empty;
            public string Protocol = string.Empty;
            /// <summary>
            /// Stays 0 unless set or read from the wire, so a message that was never filled in
            /// fails both compatibility checks.
            /// </summary>
            public int CompVersion = 0;
            public int MixId = 0;

            /// <summary>
            /// Returns true only when CompVersion equals NetworkCompatibilityVersion exactly; an
            /// older or a newer peer fails alike.
            /// </summary>
            public bool IsClientCompatible()
            {
                return CompVersion == NetworkCompatibilityVersion;
            }

            /// <summary>
            /// Makes the same exact-equality test as IsClientCompatible; the two differ only in the
            /// name used at the call site.
            /// </summary>
            public bool IsServerCompatible()
            {
                return CompVersion == NetworkCompatibilityVersion;
            }

            public override void Serialize(NetworkWriter writer)
            {
                // Wire order starts with PlayerSessionID rather than following the field
                // declarations; Deserialize depends on this exact sequence.
                writer.Write(PlayerSessionID);
                writer.Write(ClientMigrated);
                // Signed keys travel as packed unsigned values; non-negative keys keep their
                // value, while negatives wrap and are restored by the int cast on read.
                writer.WritePackedUInt32((uint)MigrateControllerKey);
                writer.Write(ClientRecovery);
                writer.WritePackedUInt32((uint)RecoverControllerKey);
                writer.Write(ServerID);
                writer.Write(RoomId);
                writer.Write(QueueName);
                writer.Write(Protocol);
                writer.WritePackedUInt32((uint)CompVersion);
                writer.WritePackedUInt32((uint)MixId);
            }

            public override void Deserialize(NetworkReader reader)
            {
                // Reads mirror Serialize one for one; adding a field means adding it at the same
                // position in both methods.
                PlayerSessionID = reader.ReadString();
                ClientMigrated = reader.ReadBoolean();
                MigrateControllerKey = (int)reader.ReadPackedUInt32();
                ClientRecovery = reader.ReadBoolean();
                RecoverControllerKey = (int)reader.ReadPackedUInt32();
                ServerID = reader.ReadString();
                RoomId = reader.ReadString();
                QueueName = reader.ReadString();
                Protocol = reader.ReadString();
                CompVersion = (int)reader.ReadPackedUInt32();
                MixId = (int)reader.ReadPackedUInt32();
            }
        }

        /// <summary>
        /// Chat payload: a packed controller key followed by the body string.
        /// </summary>
        public class ChatMessage : MessageBase
        {
            public int ControllerKey;
            /// <summary>
            /// Unlike the strings in CompatibilityMessage, Body has no default, so it is null until
            /// assigned or deserialized.
            /// </summary>
            public string Body;

            public override void Serialize(NetworkWriter writer)
            {
                writer.WritePackedUInt32((uint)ControllerKey);
                writer.Write(Body);
            }

            public override void Deserialize(NetworkReader reader)
            {
                ControllerKey = (int)reader.ReadPackedUInt32();
                Body = reader.ReadString();
            }
        }

        [System.Serializable]
        public partial class SpawnFungiMsg : MessageBase, IControllerEvent, IQueuedMessage
        {
            /// <summary>
            /// _order, _controllerKey and _ticks are public fields that also back the Order,
            /// ControllerKey and Ticks properties, so both names reach the same storage.
            /// </summary>
            public int _order;
            public int _controllerKey;
            public int _ticks;
            public int Energy;
            public int FungiKey;
            public int NodeKey;
            public bool RewardedSpawn;

            public int Order
            {
                get { return _order; }
                set { _order = value; }
            }

            public int Ticks
            {
                get { return _ticks; }
                set { _ticks = value; }
            }

            /// <summary>
            /// Double dispatch: the message picks the handler method for its own type, so the queue
            /// only needs the IQueuedMessage interface.
            /// </summary>
            public void Invoke(ICanHandleQueuedMessage handler)
            {
                handler.QOnSpawnFungi(this);
            }

            public int ControllerKey
            {
                get { return _controllerKey; }
                set { _controllerKey = value; }
            }

            public override void Serialize(NetworkWriter writer)
            {
                // The shared header goes first, as order, controller key, ticks, the same as in
                // the other queued messages; the spawn data follows.
                writer.WritePackedUInt32((uint)_order);
                writer.WritePackedUInt32((uint)_controllerKey);
                writer.WritePackedUInt32((uint)_ticks);
                // WorldPos is written as a Vector2 and Color as a color, matching ReadVector2 and
                // ReadColor in Deserialize.
                writer.Write(WorldPos);
                writer.Write(Color);
                writer.WritePackedUInt32((uint)Energy);
                writer.WritePackedUInt32((uint)FungiKey);
                writer.WritePackedUInt32((uint)NodeKey);
                writer.Write(RewardedSpawn);
            }

            public override void Deserialize(NetworkReader reader)
            {
                // Reads back in exactly the order Serialize wrote; the int casts undo the uint
                // casts used on write.
                _order = (int)reader.ReadPackedUInt32();
                _controllerKey = (int)reader.ReadPackedUInt32();
                _ticks = (int)reader.ReadPackedUInt32();
                WorldPos = reader.ReadVector2();
                Color = reader.ReadColor();
                Energy = (int)reader.ReadPackedUInt32();
                FungiKey = (int)reader.ReadPackedUInt32();
                NodeKey = (int)reader.ReadPackedUInt32();
                RewardedSpawn = reader.ReadBoolean();
            }
        }


        [System.Serializable]
        public partial class SpawnOptionsMsg : MessageBase, IControllerEvent, IQueuedMessage
        {
            public int _order;
            public int _controllerKey;
            public int _ticks;

            /// <summary>
            /// Payload fields; FromSpawnOptions fills most of them, but NewNodeKey and NewAxonKey
            /// are not set there.
            /// </summary>
            public int FungiKey;
            public int OriginKey;
            public int TargetKey;
            public int NewNodeKey;
            public int NewAxonKey;
            public int EngagedPowerupKey;
            /// <summary>
            /// Kept as a byte but written as a packed uint, so only values 0 to 255 survive a round
            /// trip; a wider SpawnType on the source is cut by the byte cast in FromSpawnOptions.
            /// </summary>
            public byte SpawnType;
            public int OriginPureEnergy;
            public int TotalPureEnergy;
            public int NewNodePureEnergy;
            public int TargetUnitPureEnergy;

            public int Order
            {
                get { return _order; }
                set { _order = value; }
            }

            public void Invoke(ICanHandleQueuedMessage handler)
            {
                handler.QOnSpawnOptions(this);
            }

            public int ControllerKey
            {
                get { return _controllerKey; }
                set { _controllerKey = value; }
            }

            public int Ticks
            {
                get { return _ticks; }
                set { _ticks = value; }
            }

            /// <summary>
            /// Copies the spawn data from a SpawnOptions into a new message. The header fields and
            /// NewNodeKey and NewAxonKey stay 0 unless the caller sets them afterwards.
            /// NewNodePureEnergy is taken from options.NewPureNodeEnergy.
            /// </summary>
            public static SpawnOptionsMsg FromSpawnOptions(SpawnOptions options)
            {
                return new SpawnOptionsMsg
                {
                    FungiKey = options.FungiKey,
                    OriginKey = options.OriginKey,
                    TargetKey = options.TargetKey,
                    SpawnType = (byte)options.SpawnType,
                    WorldPos = options.WorldPos,
                    OriginPureEnergy = options.OriginPureEnergy,
                    TotalPureEnergy = options.TotalPureEnergy,
                    NewNodePureEnergy = options.NewPureNodeEnergy,
                    TargetUnitPureEnergy = options.TargetUnitPureEnergy,
                    EngagedPowerupKey = options.EngagedPowerupKey,
                };
            }

            /// <summary>
            /// Wire order differs from the field declarations: the six keys, then SpawnType, then
            /// WorldPos, then the four energy values.
            /// </summary>
            public override void Serialize(NetworkWriter writer)
            {
                writer.WritePackedUInt32((uint)_order);
                writer.WritePackedUInt32((uint)_controllerKey);
                writer.WritePackedUInt32((uint)_ticks);
                writer.WritePackedUInt32((uint)FungiKey);
                writer.WritePackedUInt32((uint)OriginKey);
                writer.WritePackedUInt32((uint)TargetKey);
                writer.WritePackedUInt32((uint)NewNodeKey);
                writer.WritePackedUInt32((uint)NewAxonKey);
                writer.WritePackedUInt32((uint)EngagedPowerupKey);
                // The byte is widened to uint for the packed writer; Deserialize narrows it back
                // with a byte cast.
                writer.WritePackedUInt32((uint)SpawnType);
                writer.Write(WorldPos);
                // Energy values are signed ints sent through unchecked casts, so a negative value
                // such as -5 is written as 4294967291 and read back as -5.
                writer.WritePackedUInt32((uint)OriginPureEnergy);
                writer.WritePackedUInt32((uint)TotalPureEnergy);
                writer.WritePackedUInt32((uint)NewNodePureEnergy);
                writer.WritePackedUInt32((uint)TargetUnitPureEnergy);
            }

            public override void Deserialize(NetworkReader reader)
            {
                _order = (int)reader.ReadPackedUInt32();
                _controllerKey = (int)reader.ReadPackedUInt32();
                _ticks = (int)reader.ReadPackedUInt32();

                FungiKey = (int)reader.ReadPackedUInt32();
                OriginKey = (int)reader.ReadPackedUInt32();
                TargetKey = (int)reader.ReadPackedUInt32();
                NewNodeKey = (int)reader.ReadPackedUInt32();
                NewAxonKey = (int)reader.ReadPackedUInt32();
                EngagedPowerupKey = (int)reader.ReadPackedUInt32();
                SpawnType = (byte)reader.ReadPackedUInt32();
                WorldPos = reader.ReadVector2();
                OriginPureEnergy = (int)reader.ReadPackedUInt32();
                TotalPureEnergy = (int)reader.ReadPackedUInt32();
                NewNodePureEnergy = (int)reader.ReadPackedUInt32();
                TargetUnitPureEnergy = (int)reader.ReadPackedUInt32();
            }
        }



        /// <summary>
        /// Queued request naming one axon by key; its wire form is the shared header followed by
        /// AxonKey.
        /// </summary>
        [System.Serializable]
        public class InvertAxonMsg : MessageBase, IControllerEvent, IQueuedMessage
        {
            public int _order;
            public int _controllerKey;
            public int _ticks;
            public int AxonKey;

            public int Order
            {
                get { return _order; }
                set { _order = value; }
            }

            public int Ticks
            {
                get { return _ticks; }
                set { _ticks = value; }
            }

            public void Invoke(ICanHandleQueuedMessage handler)
            {
                // Routes to QOnInvertAxon; each message class calls its own handler method, so a
                // class copied from this one needs this call changed too.
                handler.QOnInvertAxon(this);
            }

            public int ControllerKey
            {
                get { return _controllerKey; }
                set { _controllerKey = value; }
            }

            public override void Serialize(NetworkWriter writer)
            {
                writer.WritePackedUInt32((uint)_order);
                writer.WritePackedUInt32((uint)_controllerKey);
                writer.WritePackedUInt32((uint)_ticks);
                writer.WritePackedUInt32((uint)AxonKey);
            }

            public override void Deserialize(NetworkReader reader)
            {
                _order = (int)reader.ReadPackedUInt32();
                _controllerKey = (int)reader.ReadPackedUInt32();
                _ticks = (int)reader.ReadPackedUInt32();
                AxonKey = (int)reader.ReadPackedUInt32();
            }
        }
        /// <summary>
        /// Same shape as InvertAxonMsg but carries a NodeKey and dispatches to QOnUpgradeNodeRange.
        /// </summary>
        [System.Serializable]
        public class UpgradeNodeRangeMsg : MessageBase, IControllerEvent, IQueuedMessage
        {
            public int _order;
            public int _controllerKey;
            public int _ticks;
            public int NodeKey;

            public int Order
            {
                get { return _order; }
                set { _order = value; }
            }

            public int Ticks
            {
                get { return _ticks; }
                set { _ticks = value; }
            }

            public void Invoke(ICanHandleQueuedMessage handler)
            {
                handler.QOnUpgradeNodeRange(this);
            }

            public int ControllerKey
            {
                get { return _controllerKey; }
                set { _controllerKey = value; }
            }

            public override void Serialize(NetworkWriter writer)
            {
                writer.WritePackedUInt32((uint)_order);
                writer.WritePackedUInt32((uint)_controllerKey);
                writer.WritePackedUInt32((uint)_ticks);
                writer.WritePackedUInt32((uint)NodeKey);
            }

            public override void Deserialize(NetworkReader reader)
            {
                _order = (int)reader.ReadPackedUInt32();
                _controllerKey = (int)reader.ReadPackedUInt32();
                _ticks = (int)reader.ReadPackedUInt32();
                NodeKey = (int)reader.ReadPackedUInt32();
            }
        }
        /// <summary>
        /// Same wire layout as InvertAxonMsg, header then AxonKey; only the Invoke target,
        /// QOnDetachAxon, tells them apart.
        /// </summary>
        [System.Serializable]
        public class DetachAxonMsg : MessageBase, IControllerEvent, IQueuedMessage
        {
            public int _order;
            public int _controllerKey;
            public int _ticks;
            public int AxonKey;

            public int Order
            {
                get { return _order; }
                set { _order = value; }
            }

            public int Ticks
            {
                get { return _ticks; }
                set { _ticks = value; }
            }

            public void Invoke(ICanHandleQueuedMessage handler)
            {
                handler.QOnDetachAxon(this);
            }

            public int ControllerKey
            {
                get { return _controllerKey; }
                set { _controllerKey = value; }
            }

            public override void Serialize(NetworkWriter writer)
            {
                writer.WritePackedUInt32((uint)_order);
                writer.WritePackedUInt32((uint)_controllerKey);
                writer.WritePackedUInt32((uint)_ticks);
                writer.WritePackedUInt32((uint)AxonKey);
            }

            public override void Deserialize(NetworkReader reader)
            {
                _order = (int)reader.ReadPackedUInt32();
                _controllerKey = (int)reader.ReadPackedUInt32();
                _ticks = (int)reader.ReadPackedUInt32();
                AxonKey = (int)reader.ReadPackedUInt32();
            }
        }
        /// <summary>
        /// Header followed by NodeKey and StartEnergy; a message with NodeKey 7 and StartEnergy 30
        /// writes the three header values, then 7, then 30, five packed values in all.
        /// </summary>
        [System.Serializable]
        public class BurstMsg : MessageBase, IControllerEvent, IQueuedMessage
        {
            public int _order;
            public int _controllerKey;
            public int _ticks;
            public int NodeKey;
            public int StartEnergy;

            public int Order
            {
                get { return _order; }
                set { _order = value; }
            }

            public int Ticks
            {
                get { return _ticks; }
                set { _ticks = value; }
            }

            public void Invoke(ICanHandleQueuedMessage handler)
            {
                handler.QOnBurst(this);
            }

            public int ControllerKey
            {
                get { return _controllerKey; }
                set { _controllerKey = value; }
            }

            public override void Serialize(NetworkWriter writer)
            {
                writer.WritePackedUInt32((uint)_order);
                writer.WritePackedUInt32((uint)_controllerKey);
                writer.WritePackedUInt32((uint)_ticks);
                writer.WritePackedUInt32((uint)NodeKey);
                writer.WritePackedUInt32((uint)StartEnergy);
            }

            public override void Deserialize(NetworkReader reader)
            {
                _order = (int)reader.ReadPackedUInt32();
                _controllerKey = (int)reader.ReadPackedUInt32();
                _ticks = (int)reader.ReadPackedUInt32();
                NodeKey = (int)reader.ReadPackedUInt32();
                StartEnergy = (int)reader.ReadPackedUInt32();
            }
        }

        /// <summary>
        /// Header followed by NodeKey and NodeEnergyBefore, both packed; dispatches to QOnAnchor.
        /// </summary>
        [System.Serializable]
        public class AnchorMsg : MessageBase, IControllerEvent, IQueuedMessage
        {
            public int _order;
            public int _controllerKey;
            public int _ticks;
            public int NodeKey;
            public int NodeEnergyBefore;

            public int Order
            {
                get { return _order; }
                set { _order = value; }
            }

            public int Ticks
            {
                get { return _ticks; }
                set { _ticks = value; }
            }

            public void Invoke(ICanHandleQueuedMessage handler)
            {
                handler.QOnAnchor(this);
            }

            public int ControllerKey
            {
                get { return _controllerKey; }
                set { _controllerKey = value; }
            }

            public override void Serialize(NetworkWriter writer)
            {
                writer.WritePackedUInt32((uint)_order);
                writer.WritePackedUInt32((uint)_controllerKey);
                writer.WritePackedUInt32((uint)_ticks);
                writer.WritePackedUInt32((uint)NodeKey);
                writer.WritePackedUInt32((uint)NodeEnergyBefore);
            }

            public override void Deserialize(NetworkReader reader)
            {
                _order = (int)reader.ReadPackedUInt32();
                _controllerKey = (int)reader.ReadPackedUInt32();
                _ticks = (int)reader.ReadPackedUInt32();
                NodeKey = (int)reader.ReadPackedUInt32();
                NodeEnergyBefore = (int)reader.ReadPackedUInt32();
            }
        }

        /// <summary>
        /// Header followed by a single FungiKey; dispatches to QOnKillFungi.
        /// </summary>
        [System.Serializable]
        public class KillFungiMsg : MessageBase, IControllerEvent, IQueuedMessage
        {
            public int _order;
            public int _controllerKey;
            public int _ticks;

            public int FungiKey;
            public int Order
            {
                get { return _order; }
                set { _order = value; }
            }

            public int Ticks
            {
                get { return _ticks; }
                set { _ticks = value; }
            }

            public void Invoke(ICanHandleQueuedMessage handler)
            {
                handler.QOnKillFungi(this);
            }

            public int ControllerKey
            {
                get { return _controllerKey; }
                set { _controllerKey = value; }
            }

            public override void Serialize(NetworkWriter writer)
            {
                writer.WritePackedUInt32((uint)_order);
                writer.WritePackedUInt32((uint)_controllerKey);
                writer.WritePackedUInt32((uint)_ticks);
                writer.WritePackedUInt32((uint)FungiKey);
            }

            public override void Deserialize(NetworkReader reader)
            {
                _order = (int)reader.ReadPackedUInt32();
                _controllerKey = (int)reader.ReadPackedUInt32();
                _ticks = (int)reader.ReadPackedUInt32();
                FungiKey = (int)reader.ReadPackedUInt32();
            }
        }




        /// <summary>
        /// Carries a color as three separate bytes after the header and dispatches to
        /// QOnChangeColor.
        /// </summary>
        [System.Serializable]
        public class ChangeColorMsg : MessageBase, IControllerEvent, IQueuedMessage
        {
            public int _order;
            public int _controllerKey;
            public int _ticks;
            public byte Red;
            public byte Green;
            public byte Blue;

            public int Order
            {
                get { return _order; }
                set { _order = value; }
            }

            public int Ticks
            {
                get { return _ticks; }
                set { _ticks = value; }
            }

            public void Invoke(ICanHandleQueuedMessage handler)
            {
                handler.QOnChangeColor(this);
            }

            public int ControllerKey
            {
                get { return _controllerKey; }
                set { _controllerKey = value; }
            }

            public override void Serialize(NetworkWriter writer)
            {
                writer.WritePackedUInt32((uint)_order);
                writer.WritePackedUInt32((uint)_controllerKey);
                writer.WritePackedUInt32((uint)_ticks);
                // Each component is widened to uint for the packed writer, whose form is variable
                // length, so a component can take more than one byte; Deserialize reads them back
                // in the same red, green, blue order.
                writer.WritePackedUInt32((uint)Red);
                writer.WritePackedUInt32((uint)Green);
                writer.WritePackedUInt32((uint)Blue);
            }

            public override void Deserialize(NetworkReader reader)
            {
                _order = (int)reader.ReadPackedUInt32();
                _controllerKey = (int)reader.ReadPackedUInt32();
                _ticks = (int)reader.ReadPackedUInt32();
                // A value above 255 on the wire would be cut to its low byte by these casts;
                // values written by Serialize always fit.
                Red = (byte)reader.ReadPackedUInt32();
                Green = (byte)reader.ReadPackedUInt32();
                Blue = (byte)reader.ReadPackedUInt32();
            }
        }

    }

}
