using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;
using static Network.Commands;
using Network;

namespace Network {
	public class IncomingMessageRouter : MonoBehaviour {
		protected NetworkSession networkSession;
		protected FungiNetworkInstance clientOrServer;
		protected ISessionEvents sessionEvents;
		protected IUnitEvents unitEvents;
		protected ITerrainEvents boundaryEvents;
		bool isDestroyed = false;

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

		protected void Init (NetworkSession session,
				 FungiNetworkInstance clientOrServer) {
			session.WillDestroy += onSessionWillDestroy;

			networkSession = session;
			this.clientOrServer = clientOrServer;
        }

		protected virtual void Init(
			ISessionEvents sessionEvents,
            ITerrainEvents boundaryEvents,
            IUnitEvents unitEvents) {
			
			this.sessionEvents = sessionEvents;
			this.boundaryEvents = boundaryEvents;
			this.unitEvents = unitEvents;

			clientOrServer.RegisterHandler(2002, spawnFoodHandler);
        	clientOrServer.RegisterHandler(2003, spawnTriangleHandler);
        	clientOrServer.RegisterHandler(2055, spawnPowerupHandler);
        	clientOrServer.RegisterHandler(2056, powerupStateChangeHandler);
        	clientOrServer.RegisterHandler(2020, baseUnitDestroyHandler);
        	clientOrServer.RegisterHandler(2021, rectifyEnergyHandler);
        	clientOrServer.RegisterHandler(2022, rectifyMulEnergyHandler);
        	clientOrServer.RegisterHandler(2010, invertAxonHandler);
        	clientOrServer.RegisterHandler(2012, detachAxonHandler);
        	clientOrServer.RegisterHandler(2011, upgradeNodeRangeHandler);
        	clientOrServer.RegisterHandler(2013, burstHandler);
        	clientOrServer.RegisterHandler(2014, anchorHandler);
        	clientOrServer.RegisterHandler(2005, killFungiHandler);
        	clientOrServer.RegisterHandler(2004, spawnFungiHandler);
        	clientOrServer.RegisterHandler(2006, spawnOptionsHandler);
        	clientOrServer.RegisterHandler(2057, changeColorHandler);
			clientOrServer.RegisterHandler(4010, rectBoundaryChangeHandler);
			clientOrServer.RegisterHandler(5003, newRemoteControllerHandler);
			clientOrServer.RegisterHandler(5004, removedRemoteControllerHandler);

			clientOrServer.RegisterHandler(2000, chatMessageHandler);
			clientOrServer.RegisterHandler (9998, accessCommandMessageHandler);
			clientOrServer.RegisterHandler (9999, accessResponseMessageHandler);

			clientOrServer.RegisterHandler (8000, eligableHofHandler);
			clientOrServer.RegisterHandler (8001, enteredHofHandler);
			clientOrServer.RegisterHandler (9995, willMigrateMessageHandler);
		}

		private void OnDestroy () {
			isDestroyed = true;

        	clientOrServer.UnregisterHandler (2002);
        	clientOrServer.UnregisterHandler (2003);
        	clientOrServer.UnregisterHandler (2020);
        	clientOrServer.UnregisterHandler (2021);
        	clientOrServer.UnregisterHandler (2022);
			clientOrServer.UnregisterHandler(2055);
			clientOrServer.UnregisterHandler(2056);
        	clientOrServer.UnregisterHandler (2010);
        	clientOrServer.UnregisterHandler (2012);
        	clientOrServer.UnregisterHandler (2011);
        	clientOrServer.UnregisterHandler (2013);
        	clientOrServer.UnregisterHandler (2014);
        	clientOrServer.UnregisterHandler (2005);
        	clientOrServer.UnregisterHandler (2004);
        	clientOrServer.UnregisterHandler (2006);
        	clientOrServer.UnregisterHandler (2057);
        	clientOrServer.UnregisterHandler (4010);
        	clientOrServer.UnregisterHandler (5003);
        	clientOrServer.UnregisterHandler (5004);
            
            clientOrServer.UnregisterHandler (6000);
	    
	    clientOrServer.UnregisterHandler (2000);
		clientOrServer.UnregisterHandler (9998);
		clientOrServer.UnregisterHandler (9999);

		clientOrServer.UnregisterHandler (9995);
		clientOrServer.UnregisterHandler (8000);
		clientOrServer.UnregisterHandler (8001);
		}

		private void onSessionWillDestroy (Session session) {
			if (!isDestroyed)
				Destroy (gameObject);
		}

		void spawnFoodHandler(NetworkMessage msg)
    	{
        	var foodMsg = msg.ReadMessage<SpawnFoodMsg>();

        	OnSpawnFood(foodMsg);
    	}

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

		public virtual void OnEnteredHof(EnteredHallOfFameMessage msg) {
			if (sessionEvents != null) {
				sessionEvents.OnEnterHof(msg);
			}
		}

		private void accessCommandMessageHandler(NetworkMessage msg) {
			var msgRead = msg.ReadMessage<AccessCommand>();

			OnAccessCommandMessage (msgRead, msg.conn);
		}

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

		protected IRemoteClientControllerEvents getController(IControllerEvent controllerEvent) {
			return networkSession.RemoteControllers[controllerEvent.ControllerKey];
		}
	}
}
