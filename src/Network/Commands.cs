/*
 * Defines the network message type ids and the message classes sent over Unity's UNET networking
 * layer; each class turns its fields into bytes in Serialize and rebuilds them in Deserialize.
 * Each Deserialize here reads its fields in the same order and with the same encodings that its
 * Serialize writes them, so the two methods of a class must always change together. Classes that
 * implement IQueuedMessage write an order number and a tick count before their own fields, and
 * their Invoke passes the message to the matching method of an ICanHandleQueuedMessage handler.
 * Integer fields travel as packed unsigned 32-bit values and are cast back to int when read.
 * JSONData is a plain string envelope that can hold a typed nested JSON payload, which
 * JSONMsg_Afk.CreateMessage builds and JSONDataNestedData.GetNestedData unpacks.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using Unity;
using System.Linq;

namespace Network
{
    public static partial class Commands
    {
        /// <summary>
        /// Message type ids are shorts because the networking layer identifies message types with
        /// 16-bit values. The ids listed here are all distinct, and since a handler is chosen by
        /// id, a new id must not repeat an existing one.
        /// </summary>
        public const short ModOptionsType = 3001;
        public const short BoundaryOptionsType = 3003;
        public const short NewRemoteControllerType = 5003;
        public const short RemovedRemoteControllerType = 5004;
        public const short PetriRadiusChangeType = 4010;
        public const short SyncHandleType = 5000;
        public const short SyncFinishType = 6000;
        public const short BaseUnitDestroyType = 2020;
        public const short RectifyEnergyType = 2021;
        public const short RectifyMulEnergyType = 2022;
        public const short SpawnFoodType = 2002;
        public const short SpawnTriangleType = 2003;
        public const short SpawnPowerupType = 2055;
        public const short PowerupStateChangeType = 2056;
        public const short WillMigrateMessageType = 9995;
        public const short InitAccessCommandType = 9997;
        public const short AccessCommandType = 9998;
        public const short EligableForHallOfFameType = 8000;
        public const short EnteredHallOfFameType = 8001;
        /// <summary>
        /// JSONMSG_AFK is an int and not a network message type. It is stored in NestedType inside
        /// the text of a JSONData message, and that message itself is sent under JSONDataType.
        /// </summary>
        public const int JSONMSG_AFK = 100;
        public const short JSONDataType = 9999;

        /// <summary>
        /// Game rule settings sent as one message. Every field has a usable default, so a message
        /// built with the parameterless constructor already describes the default rules before any
        /// field is changed.
        /// </summary>
        [Serializable]
        public class ModOptionsMsg : MessageBase
        {
            /// <summary>
            /// MixId has no initializer, so it is 0 unless set. It is the last value written and
            /// read.
            /// </summary>
            public int MixId;
            public string ServerPresetName = "Default";
            public bool Chat = true;
            public bool Console = true, ConsoleCheat = true;
            public bool LeechNotifications = false;
            public bool Fog = true;
            public bool Triangles = true;
            public bool HasPowerups = true;
            public bool AllowDetach;
            public bool Burst = true;
            public bool Anchor = GameConstants.DefaultAnchor;

            public int TravelUnitsPerUnit = GameConstants.DefaultTravelUnitsPerUnit;
            public int PowerupTravelSpeed = GameConstants.DefaultPowerupTravelSpeed;
            public float AxonLength = GameConstants.DefaultAxonLength;
            public int UnderEnergyTransferRate = 1;
            public int TransferRate = GameConstants.DefaultTransferRate;
            public int LeechRate = GameConstants.DefaultLeechRate;
            public float BurstFactor = 0.075f;
            public int MinBurstRate = 48;
            public int AxonCost = 25, AxonSquaredCost = 15;
            public int MaxNodeEnergy = GameConstants.DefaultMaxNodeEnergy;
            public float NodeEnergyToScaleRatio = .002f;
            public float FoodEnergyToScaleRatio = .002f;
            public int BulkPowerupMass = GameConstants.DefaultBulkPowerupMass;
            public float Omit = GameConstants.DefaultOmit;
            public int MaxEnergyDensity = GameConstants.DefaultMaxEnergyDensity;
            public float TakeOverFactor = GameConstants.TakeOverFactor;
            public int NewNodeEnergy = 25;
            public int DieOffEnergy = 10;
            public int RangeUpgradeCost = GameConstants.DefaultRangeUpgradeCost;
            public float RangeUpgradeLengthIncrement = GameConstants.DefaultRangeUpgradeLengthIncrement;
            public int RangeUpgradeMaxLevelZeroBased = GameConstants.DefaultRangeUpgradeMaxLevelZeroBased;
            public int SpawnEnergy = GameConstants.DefaultSpawnEnergy;
            public int RewardedSpawnEnergy = GameConstants.DefaultRewardedSpawnEnergy;
            public float UpdateTime = 0.15f;

            /// <summary>
            /// Copies only the fields assigned below from source. Any field not listed here, such
            /// as MixId, HasPowerups, Omit, AxonSquaredCost, BulkPowerupMass, MaxEnergyDensity,
            /// TravelUnitsPerUnit, PowerupTravelSpeed, UnderEnergyTransferRate and
            /// RewardedSpawnEnergy, keeps its field initializer value instead of source's value.
            /// </summary>
            public ModOptionsMsg(ModOptionsMsg source)
            {
                ServerPresetName = source.ServerPresetName;
                Chat = source.Chat;
                Console = source.Console;
                ConsoleCheat = source.ConsoleCheat;
                LeechNotifications = source.LeechNotifications;
                Fog = source.Fog;
                Triangles = source.Triangles;
                AllowDetach = source.AllowDetach;
                Burst = source.Burst;
                TransferRate = source.TransferRate;
                LeechRate = source.LeechRate;
                AxonLength = source.AxonLength;
                AxonCost = source.AxonCost;
                NewNodeEnergy = source.NewNodeEnergy;
                RangeUpgradeCost = source.RangeUpgradeCost;
                RangeUpgradeLengthIncrement = source.RangeUpgradeLengthIncrement;
                RangeUpgradeMaxLevelZeroBased = source.RangeUpgradeMaxLevelZeroBased;
                SpawnEnergy = source.SpawnEnergy;
                UpdateTime = source.UpdateTime;
                DieOffEnergy = source.DieOffEnergy;
                MinBurstRate = source.MinBurstRate;
                BurstFactor = source.BurstFactor;
                NodeEnergyToScaleRatio = source.NodeEnergyToScaleRatio;
                FoodEnergyToScaleRatio = source.FoodEnergyToScaleRatio;
                MaxNodeEnergy = source.MaxNodeEnergy;
                TakeOverFactor = source.TakeOverFactor;
                Anchor = source.Anchor;
            }

            /// <summary>
            /// The networking layer creates message instances with a parameterless constructor and
            /// then calls Deserialize, so this constructor has to exist alongside the copy
            /// constructor.
            /// </summary>
            public ModOptionsMsg() { }

            /// <summary>
            /// Writes the preset name, then ten booleans from Chat through Anchor, then the numeric
            /// settings, and finally MixId. Deserialize reads this exact sequence back. A new field
            /// must go into the same position in both methods, or every value after it is read from
            /// the wrong bytes.
            /// </summary>
            public override void Serialize(NetworkWriter writer)
            {
                writer.Write(ServerPresetName);
                writer.Write(Chat);
                writer.Write(Console);
                writer.Write(ConsoleCheat);
                writer.Write(LeechNotifications);
                writer.Write(Fog);
                writer.Write(Triangles);
                writer.Write(HasPowerups);
                writer.Write(AllowDetach);
                writer.Write(Burst);
                writer.Write(Anchor);
                // Ints are cast to uint so they can use the packed encoding. A small value such as
                // 25 takes one byte. A negative value such as -1 becomes 0xFFFFFFFF, which takes
                // the longest encoding, and the (int) cast on the reading side turns it back into
                // -1.
                writer.WritePackedUInt32((uint)TravelUnitsPerUnit);
                writer.WritePackedUInt32((uint)PowerupTravelSpeed);
                writer.Write(AxonLength);
                writer.WritePackedUInt32((uint)UnderEnergyTransferRate);
                writer.WritePackedUInt32((uint)TransferRate);
                writer.WritePackedUInt32((uint)LeechRate);
                writer.Write(BurstFactor);
                writer.WritePackedUInt32((uint)MinBurstRate);
                writer.WritePackedUInt32((uint)AxonCost);
                writer.WritePackedUInt32((uint)AxonSquaredCost);
                writer.WritePackedUInt32((uint)MaxNodeEnergy);
                writer.Write(NodeEnergyToScaleRatio);
                writer.Write(FoodEnergyToScaleRatio);
                writer.WritePackedUInt32((uint)BulkPowerupMass);
                writer.Write(Omit);
                writer.WritePackedUInt32((uint)MaxEnergyDensity);
                writer.Write(TakeOverFactor);
                writer.WritePackedUInt32((uint)NewNodeEnergy);
                writer.WritePackedUInt32((uint)DieOffEnergy);
                writer.WritePackedUInt32((uint)RangeUpgradeCost);
                writer.Write(RangeUpgradeLengthIncrement);
                writer.WritePackedUInt32((uint)RangeUpgradeMaxLevelZeroBased);
                writer.WritePackedUInt32((uint)SpawnEnergy);
                writer.WritePackedUInt32((uint)RewardedSpawnEnergy);
                writer.Write(UpdateTime);
                writer.WritePackedUInt32((uint)MixId);
            }

            /// <summary>
            /// Overwrites every field, including the ones the copy constructor leaves at their
            /// defaults. A received message therefore reflects the sender's values for all fields.
            /// </summary>
            public override void Deserialize(NetworkReader reader)
            {
                ServerPresetName = reader.ReadString();
                Chat = reader.ReadBoolean();
                Console = reader.ReadBoolean();
                ConsoleCheat = reader.ReadBoolean();
                LeechNotifications = reader.ReadBoolean();
                Fog = reader.ReadBoolean();
                Triangles = reader.ReadBoolean();
                HasPowerups = reader.ReadBoolean();
                AllowDetach = reader.ReadBoolean();
                Burst = reader.ReadBoolean();
                Anchor = reader.ReadBoolean();
                // The (int) cast undoes the (uint) cast made in Serialize. It runs unchecked, so
                // the original bit pattern, including the sign, is restored.
                TravelUnitsPerUnit = (int)reader.ReadPackedUInt32();
                PowerupTravelSpeed = (int)reader.ReadPackedUInt32();
                AxonLength = reader.ReadSingle();
                UnderEnergyTransferRate = (int)reader.ReadPackedUInt32();
                TransferRate = (int)reader.ReadPackedUInt32();
                LeechRate = (int)reader.ReadPackedUInt32();
                BurstFactor = reader.ReadSingle();
                MinBurstRate = (int)reader.ReadPackedUInt32();
                AxonCost = (int)reader.ReadPackedUInt32();
                AxonSquaredCost = (int)reader.ReadPackedUInt32();
                MaxNodeEnergy = (int)reader.ReadPackedUInt32();
                NodeEnergyToScaleRatio = reader.ReadSingle();
                FoodEnergyToScaleRatio = reader.ReadSingle();
                BulkPowerupMass = (int)reader.ReadPackedUInt32();
                Omit = reader.ReadSingle();
                MaxEnergyDensity = (int)reader.ReadPackedUInt32();
                TakeOverFactor = reader.ReadSingle();
                NewNodeEnergy = (int)reader.ReadPackedUInt32();
                DieOffEnergy = (int)reader.ReadPackedUInt32();
                RangeUpgradeCost = (int)reader.ReadPackedUInt32();
                RangeUpgradeLengthIncrement = reader.ReadSingle();
                RangeUpgradeMaxLevelZeroBased = (int)reader.ReadPackedUInt32();
                SpawnEnergy = (int)reader.ReadPackedUInt32();
                RewardedSpawnEnergy = (int)reader.ReadPackedUInt32();
                UpdateTime = reader.ReadSingle();
                // MixId must be read last because Serialize writes it last.
                MixId = (int)reader.ReadPackedUInt32();
            }
        }

        [Serializable]
        public partial class TerrainOptionsMsg : MessageBase
        {
            /// <summary>
            /// CurrentRadius, Symmetric and MixId are not set by the constructor, so they start as
            /// 0 or false until they are assigned or deserialized.
            /// </summary>
            public float LowerTreshold;
            public float CurrentRadius;
            public float MaxRadius;
            public float AreaPerPlayer;
            public bool Symmetric;
            public int MixId;

            /// <summary>
            /// Sets a threshold default, a zero-filled Nodes array, and the radius and
            /// area-per-player defaults. The other fields keep their type defaults.
            /// </summary>
            public TerrainOptionsMsg()
            {
                LowerTreshold = TerrainData.DefaultSymTreshold;
                // Nodes starts with TerrainData.TerrainSteps zero vectors. Serialize sends that
                // many entries even if none were filled in.
                Nodes = new Vector3[TerrainData.TerrainSteps];
                MaxRadius = GameConstants.MaxTerrainRadius;
                AreaPerPlayer = GameConstants.DefaultAreaPerPlayer;
            }

            /// <summary>
            /// The order is LowerTreshold, CurrentRadius, the Nodes array, MaxRadius,
            /// AreaPerPlayer, Symmetric, MixId. The array sits between two floats, so its encoding
            /// must consume exactly what the matching read expects.
            /// </summary>
            public override void Serialize(NetworkWriter writer)
            {
                writer.Write(LowerTreshold);
                writer.Write(CurrentRadius);
                // The Nodes array is written through the array helper, and _ReadArrayVector3_None
                // in Deserialize reads it back.
                GeneratedNetworkCode._WriteArrayVector3_None(writer, Nodes);
                writer.Write(MaxRadius);
                writer.Write(AreaPerPlayer);
                writer.Write(Symmetric);
                writer.WritePackedUInt32((uint)MixId);
            }

            public override void Deserialize(NetworkReader reader)
            {
                LowerTreshold = reader.ReadSingle();
                CurrentRadius = reader.ReadSingle();
                // Replaces the constructor's array with the received one. Its length therefore
                // follows the sender's array and not TerrainSteps.
                Nodes = GeneratedNetworkCode._ReadArrayVector3_None(reader);
                MaxRadius = reader.ReadSingle();
                AreaPerPlayer = reader.ReadSingle();
                Symmetric = reader.ReadBoolean();
                MixId = (int)reader.ReadPackedUInt32();
            }
        }

        [Serializable]
        public partial class NewRemoteControllerMsg : MessageBase, IQueuedMessage
        {
            /// <summary>
            /// _order and _ticks are the storage behind Order and Ticks. Like every queued message
            /// in this class, they are written first, order before ticks.
            /// </summary>
            public int _order, _ticks;
            public int Order { get { return _order; } set { _order = value; } }
            public int Ticks { get { return _ticks; } set { _ticks = value; } }
            /// <summary>
            /// Double dispatch: code that holds only an IQueuedMessage reaches
            /// QOnNewRemoteController for this concrete type without checking types.
            /// </summary>
            public void Invoke(ICanHandleQueuedMessage handler) { handler.QOnNewRemoteController(this); }

            public int Key;
            public int VerificationNumber;
            public string PlayerName;
            public bool IsMigrationClaim;

            public override void Serialize(NetworkWriter writer)
            {
                writer.WritePackedUInt32((uint)_order);
                writer.WritePackedUInt32((uint)_ticks);

                // Key and VerificationNumber are packed like the other ints. A negative value
                // still round-trips through the uint casts.
                writer.WritePackedUInt32((uint)Key);
                writer.WritePackedUInt32((uint)VerificationNumber);
                writer.Write(PlayerName);
                // ControllerColor is written as a Color between the player name and the migration
                // flag, and it is read back with ReadColor at the same position.
                writer.Write(ControllerColor);
                writer.Write(IsMigrationClaim);
            }

            /// <summary>
            /// Reads order, ticks, Key, VerificationNumber, PlayerName, ControllerColor and
            /// IsMigrationClaim, which mirrors Serialize exactly.
            /// </summary>
            public override void Deserialize(NetworkReader reader)
            {
                _order = (int)reader.ReadPackedUInt32();
                _ticks = (int)reader.ReadPackedUInt32();

                Key = (int)reader.ReadPackedUInt32();
                VerificationNumber = (int)reader.ReadPackedUInt32();
                PlayerName = reader.ReadString();
                ControllerColor = reader.ReadColor();
                IsMigrationClaim = reader.ReadBoolean();
            }
        }

        /// <summary>
        /// Queued message that carries only the Key, after the shared order and tick header, and
        /// dispatches to QOnRemovedRemoteController.
        /// </summary>
        [Serializable]
        public class RemovedRemoteControllerMsg : MessageBase, IQueuedMessage
        {
            public int _order, _ticks;
            public int Order { get { return _order; } set { _order = value; } }
            public int Ticks { get { return _ticks; } set { _ticks = value; } }
            /// <summary>
            /// Routes this message to the handler's removal method. The handler decides what the
            /// Key refers to.
            /// </summary>
            public void Invoke(ICanHandleQueuedMessage handler) { handler.QOnRemovedRemoteController(this); }

            public int Key;

            /// <summary>
            /// The wire layout is order, ticks, Key, which is the smallest queued layout in this
            /// class.
            /// </summary>
            public override void Serialize(NetworkWriter writer)
            {
                writer.WritePackedUInt32((uint)_order);
                writer.WritePackedUInt32((uint)_ticks);

                writer.WritePackedUInt32((uint)Key);
            }

            public override void Deserialize(NetworkReader reader)
            {
                _order = (int)reader.ReadPackedUInt32();
                _ticks = (int)reader.ReadPackedUInt32();

                Key = (int)reader.ReadPackedUInt32();
            }
        }

        /// <summary>
        /// Queued message that carries a single float Radius after the order and tick header.
        /// </summary>
        [Serializable]
        public class PetriRadiusChangeMsg : MessageBase, IQueuedMessage
        {
            public int _order, _ticks;
            public int Order { get { return _order; } set { _order = value; } }
            public int Ticks { get { return _ticks; } set { _ticks = value; } }
            public void Invoke(ICanHandleQueuedMessage handler) { handler.QOnPetriRadiusChange(this); }

            /// <summary>
            /// Radius is sent as a raw four-byte float, so fractional values survive the round trip
            /// unchanged.
            /// </summary>
            public float Radius;

            public override void Serialize(NetworkWriter writer)
            {
                writer.WritePackedUInt32((uint)_order);
                writer.WritePackedUInt32((uint)_ticks);

                // Written with Write(float) and read with ReadSingle. The two calls must stay
                // paired.
                writer.Write(Radius);
            }

            public override void Deserialize(NetworkReader reader)
            {
                _order = (int)reader.ReadPackedUInt32();
                _ticks = (int)reader.ReadPackedUInt32();

                Radius = reader.ReadSingle();
            }
        }

        /// <summary>
        /// Not queued: it carries its own OrderIndex and Ticks as plain fields and has no Invoke,
        /// so any handling of it happens outside this class.
        /// </summary>
        [Serializable]
        public class SyncHandleMsg : MessageBase
        {
            public int OrderIndex;
            public int Ticks;
            public int TotalSize;
            /// <summary>
            /// Payload is a byte array sent with a length prefix. TotalSize, IsPartial and
            /// PayloadStart are sent as given and are not checked against the payload here.
            /// </summary>
            public byte[] Payload;
            public bool IsPartial;
            public int PayloadStart;
            public int MixId;

            public override void Serialize(NetworkWriter writer)
            {
                writer.WritePackedUInt32((uint)OrderIndex);
                writer.WritePackedUInt32((uint)Ticks);
                writer.WritePackedUInt32((uint)TotalSize);
                // WriteBytesFull writes the array's length followed by its bytes, and
                // ReadBytesAndSize in Deserialize reads them in the same form. The fields after it
                // are read only once the whole payload has been consumed.
                writer.WriteBytesFull(Payload);
                writer.Write(IsPartial);
                writer.WritePackedUInt32((uint)PayloadStart);
                writer.WritePackedUInt32((uint)MixId);
            }

            public override void Deserialize(NetworkReader reader)
            {
                OrderIndex = (int)reader.ReadPackedUInt32();
                Ticks = (int)reader.ReadPackedUInt32();
                TotalSize = (int)reader.ReadPackedUInt32();
                // Reads the length-prefixed bytes written by WriteBytesFull. The returned array is
                // a new instance that belongs to this message.
                Payload = reader.ReadBytesAndSize();
                IsPartial = reader.ReadBoolean();
                PayloadStart = (int)reader.ReadPackedUInt32();
                MixId = (int)reader.ReadPackedUInt32();
            }
        }

        /// <summary>
        /// The wire order is MixId before Ticks. This is the opposite of SyncHandleMsg, where Ticks
        /// comes before MixId, so each class must be kept consistent with itself.
        /// </summary>
        [Serializable]
        public class SyncFinishMsg : MessageBase
        {
            public int MixId;
            public int Ticks;

            public override void Serialize(NetworkWriter writer)
            {
                writer.WritePackedUInt32((uint)MixId);
                writer.WritePackedUInt32((uint)Ticks);
            }

            public override void Deserialize(NetworkReader reader)
            {
                MixId = (int)reader.ReadPackedUInt32();
                Ticks = (int)reader.ReadPackedUInt32();
            }
        }

        /// <summary>
        /// Destroy base unit.
        /// </summary>
        [Serializable]
        public class BaseUnitDestroyMsg : MessageBase, IQueuedMessage
        {
            /// <summary>
            /// Queued message that carries one Key and dispatches to QOnBaseUnitDestroy. It uses
            /// the same order, ticks, payload layout as the other queued messages.
            /// </summary>
            public int _order;
            public int _ticks;

            public int Key;

            public int Ticks
            {
                get
                {
                    return _ticks;
                }
                set
                {
                    _ticks = value;
                }
            }

            public int Order
            {
                get
                {
                    return _order;
                }
                set
                {
                    _order = value;
                }
            }

            /// <summary>
            /// Sends the message to the handler's destroy method.
            /// </summary>
            public void Invoke(ICanHandleQueuedMessage handler) { handler.QOnBaseUnitDestroy(this); }

            public override void Serialize(NetworkWriter writer)
            {
                // The order number is written before ticks here and in every other queued message.
                // Deserialize reads them in the same sequence.
                writer.WritePackedUInt32((uint)_order);
                writer.WritePackedUInt32((uint)_ticks);

                writer.WritePackedUInt32((uint)Key);
            }

            public override void Deserialize(NetworkReader reader)
            {
                _order = (int)reader.ReadPackedUInt32();
                _ticks = (int)reader.ReadPackedUInt32();

                Key = (int)reader.ReadPackedUInt32();
            }
        }

        /// <summary>
        /// Set energy to base unit.
        /// </summary>
        [Serializable]
        public class RectifyEnergyMsg : MessageBase, IQueuedMessage
        {
            /// <summary>
            /// Queued message that pairs one Key with an Energy value and dispatches to
            /// QRectifyEnergy.
            /// </summary>
            public int _order;
            public int _ticks;

            public int Key;
            public int Energy;

            public int Ticks
            {
                get
                {
                    return _ticks;
                }
                set
                {
                    _ticks = value;
                }
            }

            public int Order
            {
                get
                {
                    return _order;
                }
                set
                {
                    _order = value;
                }
            }

            public void Invoke(ICanHandleQueuedMessage handler) { handler.QRectifyEnergy(this); }

            /// <summary>
            /// The layout is order, ticks, Key, Energy. Key and Energy are both packed, so a large
            /// energy value takes more bytes but is read back intact.
            /// </summary>
            public override void Serialize(NetworkWriter writer)
            {
                writer.WritePackedUInt32((uint)_order);
                writer.WritePackedUInt32((uint)_ticks);

                writer.WritePackedUInt32((uint)Key);
                writer.WritePackedUInt32((uint)Energy);
            }

            public override void Deserialize(NetworkReader reader)
            {
                _order = (int)reader.ReadPackedUInt32();
                _ticks = (int)reader.ReadPackedUInt32();

                Key = (int)reader.ReadPackedUInt32();
                Energy = (int)reader.ReadPackedUInt32();
            }
        }

        /// <summary>
        /// Set energy to multiple base units at once.
        /// </summary>
        [Serializable]
        public class RectifyMulEnergyMsg : MessageBase, IQueuedMessage
        {
            /// <summary>
            /// MaxCount limits how many key and energy pairs one message holds. The arrays below
            /// are always allocated with this length.
            /// </summary>
            private const int MaxCount = 32;
            public int _order;
            public int _ticks;

            public int Count;
            /// <summary>
            /// Key and Energy are parallel arrays: entry i of Energy belongs to entry i of Key.
            /// Only the first Count entries are meaningful, and the rest stay 0 after construction.
            /// </summary>
            public int[] Key = new int[MaxCount];
            public int[] Energy = new int[MaxCount];

            public int Ticks
            {
                get
                {
                    return _ticks;
                }
                set
                {
                    _ticks = value;
                }
            }

            public int Order
            {
                get
                {
                    return _order;
                }
                set
                {
                    _order = value;
                }
            }

            public void Invoke(ICanHandleQueuedMessage handler) { handler.QRectifyMulEnergy(this); }

            /// <summary>
            /// Fills the arrays from up to MaxCount nodes, taken in the order
            /// RandomDictionaryValues yields them. It skips nodes that are bursting or returning to
            /// or in the pool. Count is therefore at most MaxCount and can be smaller than the
            /// number of nodes looked at.
            /// </summary>
            public RectifyMulEnergyMsg(int ticks, Dictionary<int, Node> nodes)
            {
                _ticks = ticks;

            // Example: with 50 nodes, writeCount is 32; if 5 of those 32 are bursting, Count ends
            // at 27 and slots 27 to 31 remain 0. With an empty dictionary nothing is taken and
            // Count is 0.
            var writeCount = Mathf.Min(nodes.Count, MaxCount);
            var writeIdx = 0;
            // Take(writeCount) limits the number of nodes examined, not the number written. A
            // skipped node is not replaced by another one.
            foreach (var node in Util.Misc.RandomDictionaryValues(nodes).Take(writeCount))
            {
                // writeIdx advances only for accepted nodes, so the accepted entries are packed
                // together at the start of the arrays with no gaps.
                if (!node.IsBursting && !node.IsReturningToPoolOrInPool)
                {
                    Key[writeIdx] = node.Key;
                    // Energy is taken from the node's _pureEnergy field.
                    Energy[writeIdx] = node._pureEnergy;
                    writeIdx++;
                }
            }
            // Count records how many leading slots hold real data. The receiver should read only
            // those slots and not the full array length.
            Count = writeIdx;
            }

            /// <summary>
            /// Needed so the networking layer can create an empty instance before calling
            /// Deserialize. The arrays still start at MaxCount zeros.
            /// </summary>
            public RectifyMulEnergyMsg() { }

            public override void Serialize(NetworkWriter writer)
            {
                writer.WritePackedUInt32((uint)_order);
                writer.WritePackedUInt32((uint)_ticks);

                // Count is sent separately because both arrays go out at their full length,
                // including unused slots.
                writer.WritePackedUInt32((uint)Count);
                // Key is written in full before Energy, and Deserialize reads them back in that
                // same order.
                GeneratedNetworkCode._WriteArrayInt32_None(writer, Key);
                GeneratedNetworkCode._WriteArrayInt32_None(writer, Energy);
            }

            public override void Deserialize(NetworkReader reader)
            {
                _order = (int)reader.ReadPackedUInt32();
                _ticks = (int)reader.ReadPackedUInt32();

                Count = (int)reader.ReadPackedUInt32();
                // Replaces the preallocated arrays with the received ones, so their length follows
                // the sender's arrays.
                Key = GeneratedNetworkCode._ReadArrayInt32_None(reader);
                Energy = GeneratedNetworkCode._ReadArrayInt32_None(reader);
            }
        }

        /// <summary>
        /// Create a food.
        /// </summary>
        [Serializable]
        public partial class SpawnFoodMsg : MessageBase, IQueuedMessage
        {
            /// <summary>
            /// Queued message that spawns food. After the header come the world position, Energy
            /// and Key, and Invoke dispatches to QOnSpawnFood.
            /// </summary>
            public int _order;
            public int _ticks;

            public int Order
            {
                get
                {
                    return _order;
                }
                set
                {
                    _order = value;
                }
            }

            public int Ticks
            {
                get
                {
                    return _ticks;
                }
                set
                {
                    _ticks = value;
                }
            }
            public void Invoke(ICanHandleQueuedMessage handler) { handler.QOnSpawnFood(this); }

            public int Energy;
            public int Key;

            public override void Serialize(NetworkWriter writer)
            {
                writer.WritePackedUInt32((uint)_order);
                writer.WritePackedUInt32((uint)_ticks);

                // WorldPos is written as a Vector2, two floats, so any depth component is not
                // sent. It is read back with ReadVector2 at the same position.
                writer.Write(WorldPos);
                writer.WritePackedUInt32((uint)Energy);
                writer.WritePackedUInt32((uint)Key);
            }

            public override void Deserialize(NetworkReader reader)
            {
                _order = (int)reader.ReadPackedUInt32();
                _ticks = (int)reader.ReadPackedUInt32();

                WorldPos = reader.ReadVector2();
                Energy = (int)reader.ReadPackedUInt32();
                Key = (int)reader.ReadPackedUInt32();
            }
        }

        /// <summary>
        /// Create a triangle.
        /// </summary>
        [Serializable]
        public partial class SpawnTriangleMsg : MessageBase, IQueuedMessage
        {
            /// <summary>
            /// Queued message with the same wire layout as SpawnFoodMsg, but Invoke dispatches to
            /// QOnSpawnTriangle. The two classes differ only in which handler method receives them.
            /// </summary>
            public int _order;
            public int _ticks;

            public int Order
            {
                get
                {
                    return _order;
                }
                set
                {
                    _order = value;
                }
            }

            public int Ticks
            {
                get
                {
                    return _ticks;
                }
                set
                {
                    _ticks = value;
                }
            }

            public void Invoke(ICanHandleQueuedMessage handler) { handler.QOnSpawnTriangle(this); }

            public int Energy;
            public int Key;

            public override void Serialize(NetworkWriter writer)
            {
                writer.WritePackedUInt32((uint)_order);
                writer.WritePackedUInt32((uint)_ticks);

                // Order is position, Energy, Key, matching SpawnFoodMsg's layout. The reading side
                // expects exactly this sequence.
                writer.Write(WorldPos);
                writer.WritePackedUInt32((uint)Energy);
                writer.WritePackedUInt32((uint)Key);
            }

            public override void Deserialize(NetworkReader reader)
            {
                _order = (int)reader.ReadPackedUInt32();
                _ticks = (int)reader.ReadPackedUInt32();

                WorldPos = reader.ReadVector2();
                Energy = (int)reader.ReadPackedUInt32();
                Key = (int)reader.ReadPackedUInt32();
            }
        }

        /// <summary>
        /// Create a powerup.
        /// </summary>
        [Serializable]
        public partial class SpawnPowerupMsg : MessageBase, IQueuedMessage
        {
            /// <summary>
            /// Queued message for spawning a powerup. Its layout is like SpawnFoodMsg's, except
            /// that PowerupType takes the place of Energy.
            /// </summary>
            public int _order;
            public int _ticks;

            public int Order
            {
                get
                {
                    return _order;
                }
                set
                {
                    _order = value;
                }
            }

            public int Ticks
            {
                get
                {
                    return _ticks;
                }
                set
                {
                    _ticks = value;
                }
            }

            public void Invoke(ICanHandleQueuedMessage handler) { handler.QOnSpawnPowerup(this); }

            /// <summary>
            /// PowerupType is carried as a plain int, and its meaning is left to the handler. It is
            /// packed like the other ints.
            /// </summary>
            public int PowerupType;
            public int Key;

            public override void Serialize(NetworkWriter writer)
            {
                writer.WritePackedUInt32((uint)_order);
                writer.WritePackedUInt32((uint)_ticks);

                // Sent as position, PowerupType, Key, and Deserialize reads the same three values
                // in that order.
                writer.Write(WorldPos);
                writer.WritePackedUInt32((uint)PowerupType);
                writer.WritePackedUInt32((uint)Key);
            }

            public override void Deserialize(NetworkReader reader)
            {
                _order = (int)reader.ReadPackedUInt32();
                _ticks = (int)reader.ReadPackedUInt32();

                WorldPos = reader.ReadVector2();
                PowerupType = (int)reader.ReadPackedUInt32();
                Key = (int)reader.ReadPackedUInt32();
            }
        }

        /// <summary>
        /// Move, burst or boost activated powerup on node.
        /// </summary>
        [Serializable]
        public partial class PowerupStateChangeMsg : MessageBase, IQueuedMessage
        {
            /// <summary>
            /// Queued message describing a powerup's state on a node or axon. It dispatches to
            /// QOnPowerupStateChange.
            /// </summary>
            public int _order;
            public int _ticks;

            /// <summary>
            /// NodeKey, AxonKey, Travel and State are raw ints passed through unchanged. This class
            /// gives them no meaning and does not check their ranges.
            /// </summary>
            public int NodeKey;
            public int AxonKey;
            public int Travel;
            public int State;

            public int Key;

            public int Order
            {
                get
                {
                    return _order;
                }
                set
                {
                    _order = value;
                }
            }

            public int Ticks
            {
                get
                {
                    return _ticks;
                }
                set
                {
                    _ticks = value;
                }
            }

            public void Invoke(ICanHandleQueuedMessage handler) { handler.QOnPowerupStateChange(this); }

            public override void Serialize(NetworkWriter writer)
            {
                writer.WritePackedUInt32((uint)_order);
                writer.WritePackedUInt32((uint)_ticks);

                writer.WritePackedUInt32((uint)NodeKey);
                writer.WritePackedUInt32((uint)AxonKey);
                writer.WritePackedUInt32((uint)Travel);
                writer.WritePackedUInt32((uint)State);
                // Position is written as a Vector2 after the four packed ints and before Key.
                // Deserialize reads it at the same point.
                writer.Write(Position);
                writer.WritePackedUInt32((uint)Key);
            }

            public override void Deserialize(NetworkReader reader)
            {
                _order = (int)reader.ReadPackedUInt32();
                _ticks = (int)reader.ReadPackedUInt32();

                NodeKey = (int)reader.ReadPackedUInt32();
                AxonKey = (int)reader.ReadPackedUInt32();
                Travel = (int)reader.ReadPackedUInt32();
                State = (int)reader.ReadPackedUInt32();
                Position = reader.ReadVector2();
                Key = (int)reader.ReadPackedUInt32();
            }
        }

        /// <summary>
        /// Carries two strings, MigrateId and QueueName, written and read in that order.
        /// </summary>
        [Serializable]
        public class WillMigrateMessage : MessageBase
        {
            public string MigrateId;
            public string QueueName;

            public override void Serialize(NetworkWriter writer)
            {
                writer.Write(MigrateId);
                writer.Write(QueueName);
            }

            public override void Deserialize(NetworkReader reader)
            {
                MigrateId = reader.ReadString();
                QueueName = reader.ReadString();
            }
        }

        /// <summary>
        /// Pairs a controller key with an access key string. The packed int is written before the
        /// string.
        /// </summary>
        [Serializable]
        public class InitAccessCommand : MessageBase
        {
            public int ControllerKey;
            public string AccessKey;

            public override void Serialize(NetworkWriter writer)
            {
                // A negative ControllerKey survives the uint cast round trip, though it is written
                // with the longest packed encoding.
                writer.WritePackedUInt32((uint)ControllerKey);
                writer.Write(AccessKey);
            }

            public override void Deserialize(NetworkReader reader)
            {
                ControllerKey = (int)reader.ReadPackedUInt32();
                AccessKey = reader.ReadString();
            }
        }

        /// <summary>
        /// Carries a single command string, written and read as-is.
        /// </summary>
        [Serializable]
        public class AccessCommand : MessageBase
        {
            public string Command;

            public override void Serialize(NetworkWriter writer)
            {
                writer.Write(Command);
            }

            public override void Deserialize(NetworkReader reader)
            {
                Command = reader.ReadString();
            }
        }

        [Serializable]
        public partial class EligableForHallOfFameMessage : MessageBase
        {
            /// <summary>
            /// Name and AllTime are sent with ControllerColor written between them.
            /// </summary>
            public string Name;
            public bool AllTime;

            public override void Serialize(NetworkWriter writer)
            {
                writer.Write(Name);
                // ControllerColor is written as a Color and read with ReadColor at the same
                // position.
                writer.Write(ControllerColor);
                writer.Write(AllTime);
            }

            public override void Deserialize(NetworkReader reader)
            {
                Name = reader.ReadString();
                ControllerColor = reader.ReadColor();
                AllTime = reader.ReadBoolean();
            }
        }

        /// <summary>
        /// Sends the AllTime flag, a packed Rank and a JSON string, in that order.
        /// </summary>
        [Serializable]
        public class EnteredHallOfFameMessage : MessageBase
        {
            public bool AllTime;
            public int Rank;
            public string HofDataJSON;

            public override void Serialize(NetworkWriter writer)
            {
                writer.Write(AllTime);
                // Rank is packed, so small ranks take one byte.
                writer.WritePackedUInt32((uint)Rank);
                writer.Write(HofDataJSON);
            }

            public override void Deserialize(NetworkReader reader)
            {
                AllTime = reader.ReadBoolean();
                Rank = (int)reader.ReadPackedUInt32();
                HofDataJSON = reader.ReadString();
            }
        }

        /// <summary>
        /// Generic envelope whose only content is the Data string. Its text can hold a
        /// JSONDataNestedData object that names the inner payload's type.
        /// </summary>
        [Serializable]
        public class JSONData : MessageBase
        {
            public string Data;

            public override void Serialize(NetworkWriter writer)
            {
                writer.Write(Data);
            }

            public override void Deserialize(NetworkReader reader)
            {
                Data = reader.ReadString();
            }
        }

        /// <summary>
        /// Outer JSON shape: NestedType selects the kind of payload, and NestedData holds that
        /// payload as its own JSON string, so the inner object is encoded twice.
        /// </summary>
        [Serializable]
        public class JSONDataNestedData
        {
            public int NestedType;
            public string NestedData;

            /// <summary>
            /// Returns the nested type and gives back the inner JSON string. If parsing yields
            /// nothing or throws, it returns -1 and gives back the whole Data string instead.
            /// </summary>
            public static int GetNestedData(JSONData msg, out string nestedData)
            {
                try
                {
                    // Example: Data {"NestedType":100,"NestedData":"{\"ControllerKey\":7}"}
                    // returns 100, which is JSONMSG_AFK, with nestedData {"ControllerKey":7}.
                    // Valid JSON without a NestedType field parses with NestedType left at 0.
                    var data = JsonUtility.FromJson<JSONDataNestedData>(msg.Data);
                    // A null parse result falls through to -1, and nestedData is set to the raw
                    // Data so the caller still receives the text.
                    if (data != null)
                    {
                        nestedData = data.NestedData;
                        return data.NestedType;
                    }
                    else
                    {
                        // The out parameter must be assigned on every path. Each failure path here
                        // hands back msg.Data unchanged.
                        nestedData = msg.Data;
                        return -1;
                    }
                }
                catch
                {
                    // Any exception thrown while parsing, such as for text that is not valid JSON,
                    // is caught here. It gives the same result as a null parse: -1 and the raw
                    // Data.
                    nestedData = msg.Data;
                    return -1;
                }
            }
        }

        /// <summary>
        /// Inner payload for the away-from-keyboard notice. It holds only the controller key and
        /// travels inside JSONData under nested type JSONMSG_AFK.
        /// </summary>
        [Serializable]
        public class JSONMsg_Afk
        {
            public int ControllerKey;

            /// <summary>
            /// Builds the two-level JSON in one expression: the inner JSONMsg_Afk is serialized
            /// first, then placed as a string into a JSONDataNestedData tagged JSONMSG_AFK, and
            /// that is serialized into Data. GetNestedData followed by parsing nestedData as
            /// JSONMsg_Afk reverses it.
            /// </summary>
            public static JSONData CreateMessage(int controllerKey)
            {
                return new JSONData
                {
                    Data = JsonUtility.ToJson(new JSONDataNestedData
                    {
                        NestedType = Commands.JSONMSG_AFK,
                        NestedData = JsonUtility.ToJson(new JSONMsg_Afk
                        {
                            ControllerKey = controllerKey
                        })
                    })
                };
            }
        }
    }
}
