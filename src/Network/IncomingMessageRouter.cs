/*
 * Turns raw UNET messages into typed game events. Init binds one handler per message type on the
 * shared client-or-server instance. Each private handler reads its message body with ReadMessage
 * and passes it to a public virtual On* method. That method forwards it to the unit, terrain or
 * session event sink, or, for controller-scoped messages, to the remote controller looked up in
 * the session. Subclasses override the On* methods to change how messages are delivered. The
 * router's lifetime follows the session: WillDestroy destroys the GameObject, and OnDestroy
 * unregisters the message types.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;
using static Network.Commands;
using Network;

namespace Network {
	/// <summary>
	/// It is a MonoBehaviour so it can sit on its own GameObject and receive OnDestroy, and so a
	/// subclass can run coroutines. Build it through Create so that both Init steps run in order.
	/// </summary>
	public class IncomingMessageRouter : MonoBehaviour {
		/// <summary>
		/// Holds the RemoteControllers table that getController indexes. It is also the session
		/// whose WillDestroy event this router subscribes to.
		/// </summary>
		protected NetworkSession networkSession;
		/// <summary>
		/// Shared network endpoint that handlers are registered on and removed from. It must be set
		/// before the second Init runs.
		/// </summary>
		protected FungiNetworkInstance clientOrServer;
		/// <summary>
		/// Event sinks. The base On* methods skip delivery when a sink is null, so a router can be
		/// created with only some of them.
		/// </summary>
		protected ISessionEvents sessionEvents;
		protected IUnitEvents unitEvents;
		protected ITerrainEvents boundaryEvents;
		/// <summary>
		/// Set in OnDestroy so that onSessionWillDestroy does not call Destroy again on an object
		/// that is already being torn down.
		/// </summary>
		bool isDestroyed = false;

		/// <summary>
		/// Creates a new GameObject named MessageRouter, attaches the router and runs the two Init
		/// overloads in this order. The first Init stores clientOrServer, and the second needs it
		/// to register handlers. Swapping them would register handlers against a null instance.
		/// </summary>
		public static IncomingMessageRouter Create(
            	NetworkSession session,
            	FungiNetworkInstance clientOrServer,
				ISessionEvents sessionEvents,
            	ITerrainEvents boundaryEvents,
            	IUnitEvents unitEvents
				)
        {
           	GameObject go = new GameObject("MessageRouter");
        	IncomingMessageRouter router = go.AddComponent<IncomingMessageRouter>();
        	router.Init(session, clientOrServer);
			router.Init(sessionEvents, boundaryEvents, unitEvents);

			return router;
        }

		/// <summary>
		/// Subscribes to the session's WillDestroy event and stores both references. It is
		/// protected and non-virtual, so subclasses share it unchanged.
		/// </summary>
		protected void Init (NetworkSession session,
				 FungiNetworkInstance clientOrServer) {
			session.WillDestroy += onSessionWillDestroy;

			networkSession = session;
			this.clientOrServer = clientOrServer;
        }

		/// <summary>
		/// Virtual so a subclass can change the wiring. It stores the three sinks and then
		/// registers one handler for each incoming message type. Each registration ties a short
		/// message-type id from Commands or Bidirectional to one of the private reader methods
		/// below.
		/// </summary>
		protected virtual void Init(
			ISessionEvents sessionEvents,
            ITerrainEvents boundaryEvents,
            IUnitEvents unitEvents) {
			
			this.sessionEvents = sessionEvents;
			this.boundaryEvents = boundaryEvents;
			this.unitEvents = unitEvents;

			clientOrServer.RegisterHandler(SpawnFoodType, spawnFoodHandler);
        	clientOrServer.RegisterHandler(SpawnTriangleType, spawnTriangleHandler);
        	clientOrServer.RegisterHandler(SpawnPowerupType, spawnPowerupHandler);
        	clientOrServer.RegisterHandler(PowerupStateChangeType, powerupStateChangeHandler);
        	clientOrServer.RegisterHandler(BaseUnitDestroyType, baseUnitDestroyHandler);
        	clientOrServer.RegisterHandler(RectifyEnergyType, rectifyEnergyHandler);
        	clientOrServer.RegisterHandler(RectifyMulEnergyType, rectifyMulEnergyHandler);
        	clientOrServer.RegisterHandler(Bidirectional.InvertAxonType, invertAxonHandler);
        	clientOrServer.RegisterHandler(Bidirectional.DetachAxonType, detachAxonHandler);
        	clientOrServer.RegisterHandler(Bidirectional.UpgradeNodeRangeType, upgradeNodeRangeHandler);
        	clientOrServer.RegisterHandler(Bidirectional.BurstType, burstHandler);
        	clientOrServer.RegisterHandler(Bidirectional.AnchorType, anchorHandler);
        	clientOrServer.RegisterHandler(Bidirectional.KillFungiType, killFungiHandler);
        	clientOrServer.RegisterHandler(Bidirectional.SpawnFungiType, spawnFungiHandler);
        	clientOrServer.RegisterHandler(Bidirectional.SpawnOptionsType, spawnOptionsHandler);
        	clientOrServer.RegisterHandler(Bidirectional.ChangeColorType, changeColorHandler);
			// The petri radius message is handled by the method named for a rect boundary change.
			// Both names lead to the same terrain sink call.
			clientOrServer.RegisterHandler(PetriRadiusChangeType, rectBoundaryChangeHandler);
			clientOrServer.RegisterHandler(NewRemoteControllerType, newRemoteControllerHandler);
			clientOrServer.RegisterHandler(RemovedRemoteControllerType, removedRemoteControllerHandler);

			clientOrServer.RegisterHandler(Bidirectional.ChatMessageType, chatMessageHandler);
			// Access commands keep the sender's NetworkConnection, which is passed on to the
			// virtual method so an override can reply to that connection.
			clientOrServer.RegisterHandler (AccessCommandType, accessCommandMessageHandler);
			// Messages of JSONDataType are read as JSONData and reach the session sink through the
			// access-response path.
			clientOrServer.RegisterHandler (JSONDataType, accessResponseMessageHandler);

			clientOrServer.RegisterHandler (EligableForHallOfFameType, eligableHofHandler);
			clientOrServer.RegisterHandler (EnteredHallOfFameType, enteredHofHandler);
			clientOrServer.RegisterHandler (WillMigrateMessageType, willMigrateMessageHandler);
		}

		/// <summary>
		/// Sets the destroyed flag first, then removes the registrations so clientOrServer no
		/// longer calls into this component once it is gone.
		/// </summary>
		private void OnDestroy () {
			isDestroyed = true;

        	clientOrServer.UnregisterHandler (SpawnFoodType);
        	clientOrServer.UnregisterHandler (SpawnTriangleType);
        	clientOrServer.UnregisterHandler (BaseUnitDestroyType);
        	clientOrServer.UnregisterHandler (RectifyEnergyType);
        	clientOrServer.UnregisterHandler (RectifyMulEnergyType);
			clientOrServer.UnregisterHandler(SpawnPowerupType);
			clientOrServer.UnregisterHandler(PowerupStateChangeType);
        	clientOrServer.UnregisterHandler (Bidirectional.InvertAxonType);
        	clientOrServer.UnregisterHandler (Bidirectional.DetachAxonType);
        	clientOrServer.UnregisterHandler (Bidirectional.UpgradeNodeRangeType);
        	clientOrServer.UnregisterHandler (Bidirectional.BurstType);
        	clientOrServer.UnregisterHandler (Bidirectional.AnchorType);
        	clientOrServer.UnregisterHandler (Bidirectional.KillFungiType);
        	clientOrServer.UnregisterHandler (Bidirectional.SpawnFungiType);
        	clientOrServer.UnregisterHandler (Bidirectional.SpawnOptionsType);
        	clientOrServer.UnregisterHandler (Bidirectional.ChangeColorType);
        	clientOrServer.UnregisterHandler (PetriRadiusChangeType);
        	clientOrServer.UnregisterHandler (NewRemoteControllerType);
        	clientOrServer.UnregisterHandler (RemovedRemoteControllerType);
            
            clientOrServer.UnregisterHandler (SyncFinishType);
	    
	    clientOrServer.UnregisterHandler (Bidirectional.ChatMessageType);
		clientOrServer.UnregisterHandler (AccessCommandType);
		clientOrServer.UnregisterHandler (JSONDataType);

		clientOrServer.UnregisterHandler (WillMigrateMessageType);
		clientOrServer.UnregisterHandler (EligableForHallOfFameType);
		clientOrServer.UnregisterHandler (EnteredHallOfFameType);
		}

		/// <summary>
		/// Session teardown destroys the router's GameObject, and that triggers OnDestroy and the
		/// unregistration. The flag stops a second Destroy when the object is already being
		/// destroyed.
		/// </summary>
		private void onSessionWillDestroy (Session session) {
			if (!isDestroyed)
				Destroy (gameObject);
		}

		/// <summary>
		/// Each private handler deserializes exactly one message type, once, and passes the
		/// resulting object to its virtual On* method. Overrides therefore receive a message that
		/// has already been read and never touch the NetworkMessage.
		/// </summary>
		void spawnFoodHandler(NetworkMessage msg)
    	{
        	var foodMsg = msg.ReadMessage<SpawnFoodMsg>();

        	OnSpawnFood(foodMsg);
    	}

		/// <summary>
		/// Base behaviour forwards directly to the unit sink, or drops the message when no unit
		/// sink was supplied.
		/// </summary>
		public virtual void OnSpawnFood(SpawnFoodMsg msg) {
			if (unitEvents != null)
				unitEvents.OnSpawnFood(msg);
		}

    	void spawnTriangleHandler(NetworkMessage msg)
    	{
        	var triangleMsg = msg.ReadMessage<SpawnTriangleMsg>();

        	OnSpawnTriangle(triangleMsg);
    	}

		public virtual void OnSpawnTriangle(SpawnTriangleMsg msg) {
			if (unitEvents != null)
				unitEvents.OnSpawnTriangle(msg);
		}

		void spawnPowerupHandler(NetworkMessage msg)
		{
			var powerupMsg = msg.ReadMessage<SpawnPowerupMsg>();

			OnSpawnPowerup(powerupMsg);
		}

		public virtual void OnSpawnPowerup(SpawnPowerupMsg msg) {
			if (unitEvents != null)
				unitEvents.OnSpawnPowerup(msg);
		}

		void powerupStateChangeHandler(NetworkMessage msg)
		{
			var powerupStateMsg = msg.ReadMessage<PowerupStateChangeMsg>();

			OnPowerupStateChange(powerupStateMsg);
		}

		public virtual void OnPowerupStateChange(PowerupStateChangeMsg msg) {
			if (unitEvents != null)
				unitEvents.OnPowerupStateChange(msg);
		}

    	void baseUnitDestroyHandler(NetworkMessage msg)
    	{
        	var baseMsg = msg.ReadMessage<BaseUnitDestroyMsg>();

        	OnBaseUnitDestroy(baseMsg);
    	}

		public virtual void OnBaseUnitDestroy(BaseUnitDestroyMsg msg) {
			if (unitEvents != null)
				unitEvents.OnBaseUnitDestroy(msg);
		}

    	void rectifyEnergyHandler(NetworkMessage msg)
    	{
        	var energyMsg = msg.ReadMessage<RectifyEnergyMsg>();

        	OnRectifyEnergy(energyMsg);
    	}

		public virtual void OnRectifyEnergy(RectifyEnergyMsg msg) {
			if (unitEvents != null) {
				unitEvents.OnRectifyEnergy(msg);
			}
		}

		void rectifyMulEnergyHandler(NetworkMessage msg) {
			var energyMsg = msg.ReadMessage<RectifyMulEnergyMsg>();

        	OnRectifyMulEnergy(energyMsg);
    	}

		public virtual void OnRectifyMulEnergy(RectifyMulEnergyMsg msg) {
			if (unitEvents != null) {
				unitEvents.OnRectifyMulEnergy(msg);
			}
		}

		void changeColorHandler(NetworkMessage msg)
		{
			var msgRead = msg.ReadMessage<Bidirectional.ChangeColorMsg>();

			OnChangeColor(msgRead);
		}

		/// <summary>
		/// Controller-scoped messages are not null-checked. Delivery depends on getController
		/// finding an entry for the message's ControllerKey.
		/// </summary>
		public virtual void OnChangeColor(Bidirectional.ChangeColorMsg msg) {
			getController(msg).OnChangeColor(msg);
		}

		void killFungiHandler(NetworkMessage msg)
		{
			var msgRead = msg.ReadMessage<Bidirectional.KillFungiMsg>();

			OnKillFungi(msgRead);
		}

		public virtual void OnKillFungi(Bidirectional.KillFungiMsg msg) {
			getController(msg).OnKill(msg);
		}

		void spawnFungiHandler(NetworkMessage msg)
		{
			var msgRead = msg.ReadMessage<Bidirectional.SpawnFungiMsg>();

			OnSpawnFungi(msgRead);
		}

		public virtual void OnSpawnFungi(Bidirectional.SpawnFungiMsg msg) {
			getController(msg).OnSpawnFungi(msg);
		}

		void spawnOptionsHandler(NetworkMessage msg)
		{
			var msgRead = msg.ReadMessage<Bidirectional.SpawnOptionsMsg>();

			OnSpawnOptions(msgRead);
		}

		public virtual void OnSpawnOptions(Bidirectional.SpawnOptionsMsg msg) {
			getController(msg).OnSpawnOptions(msg);
		}

		void invertAxonHandler(NetworkMessage msg)
		{
			var msgRead = msg.ReadMessage<Bidirectional.InvertAxonMsg>();

			OnInvertAxon(msgRead);
		}

		public virtual void OnInvertAxon(Bidirectional.InvertAxonMsg msg) {
			getController(msg).OnInvertAxon(msg);
		}

		void detachAxonHandler(NetworkMessage msg)
		{
			var msgRead = msg.ReadMessage<Bidirectional.DetachAxonMsg>();

			OnDetachAxon(msgRead);
		}

		public virtual void OnDetachAxon(Bidirectional.DetachAxonMsg msg) {
			getController(msg).OnDetachAxon(msg);
		}

		void upgradeNodeRangeHandler(NetworkMessage msg)
		{
			var msgRead = msg.ReadMessage<Bidirectional.UpgradeNodeRangeMsg>();

			OnUpgradeNodeRange(msgRead);
		}

		public virtual void OnUpgradeNodeRange(Bidirectional.UpgradeNodeRangeMsg msg) {
			getController(msg).OnUpgradeNodeRange(msg);
		}

		void burstHandler(NetworkMessage msg)
		{
			var msgRead = msg.ReadMessage<Bidirectional.BurstMsg>();

			OnBurst(msgRead);
		}

		public virtual void OnBurst(Bidirectional.BurstMsg msg) {
			getController(msg).OnBurst(msg);
		}

		void anchorHandler(NetworkMessage msg)
		{
			var msgRead = msg.ReadMessage<Bidirectional.AnchorMsg>();

			OnAnchor(msgRead);
		}

		public virtual void OnAnchor(Bidirectional.AnchorMsg msg) {
			getController(msg).OnAnchor(msg);
		}

		private void rectBoundaryChangeHandler(NetworkMessage msg) 
		{
			var msgRead = msg.ReadMessage<PetriRadiusChangeMsg>();

			OnRectBoundaryChange(msgRead);
		}

		/// <summary>
		/// Forwards to OnPetriRadiusChange on the terrain sink, the only member of that sink this
		/// router calls.
		/// </summary>
		public virtual void OnRectBoundaryChange(PetriRadiusChangeMsg msg) {
			if (boundaryEvents != null) {
				boundaryEvents.OnPetriRadiusChange(msg);
			}
		}

		private void newRemoteControllerHandler(NetworkMessage msg)
		{
			var msgRead = msg.ReadMessage<NewRemoteControllerMsg>();

			OnNewRemoteController(msgRead);
		}

		public virtual void OnNewRemoteController(NewRemoteControllerMsg msg) {
			if (sessionEvents != null) {
				sessionEvents.OnNewRemoteController(msg);
			}
		}

		private void removedRemoteControllerHandler(NetworkMessage msg)
		{
			var msgRead = msg.ReadMessage<RemovedRemoteControllerMsg>();

			OnRemovedRemoteController(msgRead);
		}

		public virtual void OnRemovedRemoteController(RemovedRemoteControllerMsg msg) {
			if (sessionEvents != null) {
				sessionEvents.OnRemovedRemoteController(msg);
			}
		}

		private void chatMessageHandler(NetworkMessage msg) {
			var msgRead = msg.ReadMessage<Bidirectional.ChatMessage>();

			OnChatMessage (msgRead);
		}

		public virtual void OnChatMessage(Bidirectional.ChatMessage msg) {
			if (sessionEvents != null) {
				sessionEvents.OnChatMessage(msg);
			}
		}

		private void eligableHofHandler(NetworkMessage msg) {
			var msgRead = msg.ReadMessage<EligableForHallOfFameMessage>();

			OnEligableHof (msgRead);
		}

		public virtual void OnEligableHof(EligableForHallOfFameMessage msg) {
			if (sessionEvents != null) {
				sessionEvents.OnEligableHof(msg);
			}
		}

		private void enteredHofHandler(NetworkMessage msg) {
			var msgRead = msg.ReadMessage<EnteredHallOfFameMessage>();

			OnEnteredHof (msgRead);
		}

		/// <summary>
		/// Forwards to the session sink method named OnEnterHof.
		/// </summary>
		public virtual void OnEnteredHof(EnteredHallOfFameMessage msg) {
			if (sessionEvents != null) {
				sessionEvents.OnEnterHof(msg);
			}
		}

		private void accessCommandMessageHandler(NetworkMessage msg) {
			var msgRead = msg.ReadMessage<AccessCommand>();

			OnAccessCommandMessage (msgRead, msg.conn);
		}

		/// <summary>
		/// Empty in this class, so access commands are read and then ignored unless a subclass
		/// overrides this method.
		/// </summary>
		public virtual void OnAccessCommandMessage (AccessCommand msg, NetworkConnection conn) {
		}

		private void accessResponseMessageHandler(NetworkMessage msg) {
			var msgRead = msg.ReadMessage<JSONData>();

			OnAccessResponseMessage (msgRead);
		}

		public virtual void OnAccessResponseMessage(JSONData msg) {
			if (sessionEvents != null) {
				sessionEvents.OnJSONDataMessage(msg);
			}
		}

		private void willMigrateMessageHandler (NetworkMessage msg) {
			var msgRead = msg.ReadMessage<WillMigrateMessage> ();

			OnWillMigrateMessage (msgRead);
		}

		public virtual void OnWillMigrateMessage(WillMigrateMessage msg) {
			if (sessionEvents != null) {
				sessionEvents.OnWillMigrateMessage(msg);
			}
		}

		/// <summary>
		/// Looks up the remote controller by the key that every controller event carries. For
		/// example, a BurstMsg with ControllerKey 3 goes to RemoteControllers[3]. What happens for
		/// an unknown key depends on that collection's indexer.
		/// </summary>
		protected IRemoteClientControllerEvents getController(IControllerEvent controllerEvent) {
			return networkSession.RemoteControllers[controllerEvent.ControllerKey];
		}
	}
}
