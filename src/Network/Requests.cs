/*
 * Declares the message-type ids and wire formats for client requests. Each message writes its
 * fields in a fixed order with UNET's NetworkWriter and reads them back in the same order. Any
 * field change must therefore be made to both Serialize and Deserialize on both ends of the
 * connection. Integers travel as packed unsigned 32-bit values.
 */
using UnityEngine;
using UnityEngine.Networking;
using static Network.Commands;

namespace Network {
	public class Requests {

		/// <summary>
		/// These constants are the short ids used to register handlers and send messages. Each
		/// request type needs an id that is distinct from every other registered message type.
		/// </summary>
		public const short ClientModsRequestType = 3000;
		public const short ClientBoundaryRequestType = 3002;
		public const short ClientSyncRequestType = 3004;
		public const short SyncHandlePartialConfirmType = 5001;
		public const short ClientRequestOwnedControllerType = 5002;
		public const short ClientNameChangeRequestType = 3005;

		public class ClientModsRequestMsg : MessageBase
		{
			public int MixId;
			public override void Serialize(NetworkWriter writer) {
				// The int is cast to uint before packing. A negative value such as -1 becomes
				// 4294967295, takes five bytes on the wire, and casts back to -1 when read.
				writer.WritePackedUInt32((uint)MixId);
			}

			public override void Deserialize(NetworkReader reader)
			{
				MixId = (int)reader.ReadPackedUInt32();
			}
		}

		public class ClientBoundaryRequestMsg : MessageBase
		{
			public int MixId;

			public override void Serialize(NetworkWriter writer) {
				writer.WritePackedUInt32((uint)MixId);
			}

			public override void Deserialize(NetworkReader reader)
			{
				MixId = (int)reader.ReadPackedUInt32();
			}
		}

		public class ClientSyncRequestMsg : MessageBase
		{
			public int MixId;

			public override void Serialize(NetworkWriter writer) { 
			   writer.WritePackedUInt32((uint)MixId);
			}

			public override void Deserialize(NetworkReader reader)
			{
			   MixId = (int)reader.ReadPackedUInt32();
			}
		}
		
		public class SyncHandlePartialConfirmMsg : MessageBase
		{
			/// <summary>
			/// Wire order is BytesReceived, then IsPartial, then MixId, and Deserialize reads them
			/// in exactly that order.
			/// </summary>
			public int BytesReceived;
			public bool IsPartial;
			public int MixId;

			public override void Serialize(NetworkWriter writer) { 
				writer.WritePackedUInt32((uint)BytesReceived);
				writer.Write(IsPartial); 
				writer.WritePackedUInt32((uint)MixId); 
			}

			public override void Deserialize(NetworkReader reader) {
				BytesReceived = (int)reader.ReadPackedUInt32();
				IsPartial = reader.ReadBoolean();
				MixId = (int)reader.ReadPackedUInt32();
			}
		}

		public class ClientRequestOwnedControllerMsg : MessageBase {
			public int VerificationNumber;
			public string PlayerName;
			public int MixId;

			public override void Serialize (NetworkWriter writer) {
				writer.WritePackedUInt32((uint)VerificationNumber);
				writer.Write(PlayerName);
				writer.WritePackedUInt32((uint)MixId);
			}

			public override void Deserialize (NetworkReader reader) {
				VerificationNumber = (int)reader.ReadPackedUInt32();
				PlayerName = reader.ReadString();
				MixId = (int)reader.ReadPackedUInt32();
			}
		}

		/// <summary>
		/// Implements IControllerEvent, so routing by ControllerKey, such as the router's
		/// getController lookup, applies to this message.
		/// </summary>
		public class ClientNamechangeRequestMsg : MessageBase, IControllerEvent
		{
			public int _controllerKey;
			public int _ticks;
			public string PlayerName;

			public int ControllerKey {
				get {return _controllerKey;} 
				set {_controllerKey = value;}
			}
			public int Ticks 
			{
				get{return _ticks;}
				set{_ticks = value;}
			}

			//Serialization functions
			public override void Serialize(NetworkWriter writer)
			{
				// Key and ticks go first as packed values, then the name string. The reader
				// mirrors this sequence.
				writer.WritePackedUInt32((uint)_controllerKey);
				writer.WritePackedUInt32((uint)_ticks);
				writer.Write(PlayerName);
			}

			public override void Deserialize(NetworkReader reader)
			{
				_controllerKey = (int)reader.ReadPackedUInt32();
				_ticks = (int)reader.ReadPackedUInt32();
				PlayerName = reader.ReadString();
			}
		}
	}

	/// <summary>
	/// Plain data holder with no serialization of its own.
	/// </summary>
	public class ClientMigrateInfo {
		public string MigrateId;
		public int ControllerKey;
		public string QueueName;
	}
}
