/*
 * Moves a compressed game-state snapshot from server to client in chunks and rebuilds the client
 * session from it. Receive sends the sync request and registers chunk and finish handlers on the
 * connection. Each chunk is copied into a buffer sized by the first chunk's TotalSize and
 * confirmed with the running byte count. The completion callback fires once both all bytes and the
 * finish message have arrived, in either order, and at most once. ApplyState then decompresses the
 * buffer and rebuilds controllers, food and powerups.
 */
using static Network.Commands;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using Util;

namespace Network {
    //Server to client builds a state message and sends it
    //the client will apply the message and will finish when the queue is synced
    public class ServerToClientStateSyncHandler {

        //SERVER SIDE
        Dictionary<int, BaseUnit> units;
        /// <summary>
        /// On the client this is allocated when the first chunk arrives, and ApplyState replaces it
        /// with the decompressed bytes.
        /// </summary>
        byte[] data;
        /// <summary>
        /// The server tick stamp from the first chunk, which ApplyState returns.
        /// </summary>
        int TicksOnCreation;
        int stateSyncMaxBytesPerMessage;

        //CLIENT SIDE
        public int ServerQueueOrder { get; private set; }
        UnityAction<bool, int> receiveCallback;
        UnityAction<int> OnFirstReceive;
        FungiNetworkInstance logger;
        NetworkConnection clientSideNetworkConnection;
        int clientSideMixId;
        int syncFinishEndTicks;
        bool aborted;
        int receivedBytes;
        /// <summary>
        /// This flag and syncFinishReceived let either the last chunk or the finish message,
        /// whichever comes second, trigger completion.
        /// </summary>
        bool allReceived;
        bool syncFinishReceived;
        bool callbackMade;

        public ServerToClientStateSyncHandler(FungiNetworkInstance logTo) {
            logger = logTo;
            stateSyncMaxBytesPerMessage = logTo.StateSyncMaxBytesPerMessage;
        }

        //CLIENT receive sync
        public void Receive(NetworkConnection connection, int mixId, UnityAction<int> onFirstReceive, UnityAction<bool, int> callback) {
            // Sends the sync request with the MixId, then registers the chunk and finish handlers
            // on the same connection.
            OnFirstReceive = onFirstReceive;
            receiveCallback = callback;
            clientSideNetworkConnection = connection;
            clientSideMixId = mixId;
            var requestmsg = new Requests.ClientSyncRequestMsg();
            requestmsg.MixId = mixId;
            clientSideNetworkConnection.Send(Requests.ClientSyncRequestType, requestmsg);
            clientSideNetworkConnection.RegisterHandler(SyncHandleType, onReceiveSyncHandle); //routed via network client
            clientSideNetworkConnection.RegisterHandler(SyncFinishType, onReceiveSyncFinish); //routed via .
        }

        /// <summary>
        /// Unregisters both handlers. The aborted flag also makes a chunk that is still routed
        /// report failure and makes ApplyState refuse to run.
        /// </summary>
        public void Abort() {
            if (clientSideNetworkConnection != null) {
                clientSideNetworkConnection.UnregisterHandler(SyncHandleType);
                clientSideNetworkConnection.UnregisterHandler(SyncFinishType);
            }
            aborted = true;
        }

        //2.2
        void onReceiveSyncFinish(NetworkMessage msg) {
            // Stores the end ticks and completes only if every byte is already in. Otherwise the
            // final chunk completes later using the stored ticks.
            SyncFinishMsg finishmsg = msg.ReadMessage<SyncFinishMsg>();
            syncFinishEndTicks = finishmsg.Ticks;
            syncFinishReceived = true;
            if(allReceived) {
                doClientCallback(true, finishmsg.Ticks);
            }
        }

        /// <summary>
        /// Guards the once-only callback. For example, a byte-count overrun that follows a
        /// successful completion only logs a warning.
        /// </summary>
        void doClientCallback(bool success, int endTicks) {
            if (!callbackMade) {
                receiveCallback.Invoke(success, endTicks);
                callbackMade = true;
            }
            else {
                logger.LogWarning("SyncHandler callback made more than once");
            }
        }

        //2.1
        void onReceiveSyncHandle(NetworkMessage msg) {
            if (aborted) {
                doClientCallback(false, 0);
                return;
            }
            SyncHandleMsg handle = msg.ReadMessage<SyncHandleMsg>();

            // The first chunk, while data is still null, fixes the total size, queue order and
            // tick stamp. A negative size is rejected, and a size of 0 allocates an empty buffer.
            if (data == null) {
                if (handle.TotalSize < 0) {
                    logger.LogError("Sync total size is invalid: " + handle.TotalSize);
                    doClientCallback(false, 0);
                    return;
                }
                if(OnFirstReceive != null) OnFirstReceive(handle.Ticks);

                ServerQueueOrder = handle.OrderIndex;
                TicksOnCreation = handle.Ticks;
                data = new byte[handle.TotalSize];
                //data assumed to be of the correct total size from now on
                receivedBytes = 0;
            }

            // The subtraction form cannot overflow the way start plus length could. For example,
            // with a 1000-byte buffer, a 300-byte payload at 800 fails because 800 > 700.
            if (handle.Payload == null || handle.PayloadStart < 0 || handle.PayloadStart > data.Length - handle.Payload.Length) {
                logger.LogError("Sync payload does not fit the specified total size");
                doClientCallback(false, 0);
                return;
            }

            Array.Copy(handle.Payload, 0, data, handle.PayloadStart, handle.Payload.Length);
            // This counts the total bytes copied, and completion compares that count with
            // TotalSize.
            receivedBytes += handle.Payload.Length;
            //send confirm
            Requests.SyncHandlePartialConfirmMsg confirm = new Requests.SyncHandlePartialConfirmMsg {
                IsPartial = handle.IsPartial,
                BytesReceived = receivedBytes,
                MixId = clientSideMixId
            };
            // Each chunk is confirmed with the running total and echoes its IsPartial flag.
            msg.conn.Send(Requests.SyncHandlePartialConfirmType, confirm);

            // Once the count reaches the total, the chunk handler is removed. The sync completes
            // now only if the finish message has already been seen.
            if (receivedBytes == handle.TotalSize) {
                logger.Log("Sync done, received " + receivedBytes + " bytes");
                msg.conn.UnregisterHandler(SyncHandleType);
                allReceived = true;
                if (syncFinishReceived) {
                    doClientCallback(true, syncFinishEndTicks);
                }
            }
            else if (receivedBytes > handle.TotalSize) {
                logger.LogError("Sync received more data than server specified");
                doClientCallback(false, 0);
            }
        }

        /// <summary>
        /// Clears the controllers and pools all units, then reads the decompressed stream in a
        /// fixed order. First an int count of controllers, then an int count of food entries (each
        /// a key, a triangle flag and a body), then an int count of powerups (each a key and a
        /// body). Finalization runs after every unit exists. The method returns the snapshot's tick
        /// stamp, or 0 when the sync was aborted.
        /// </summary>
        public int ApplyState(NetworkClientSession session) {
            if(aborted) {
                logger.LogError("Applying state while sync handler is aborted!");
                return 0;
            }
                session.ClearControllers();
                session.UnitManager.ReturnAllToPool();
                if(session.UnitManager.AllUnits.Count > 0) {
                    Debug.LogError("UnitManager still has units");
                }

                logger.Log("Applying Sync, client ticks: " + session.Ticks + " server ticks: " + TicksOnCreation + " queue order: " + ServerQueueOrder);
                List<Powerup> powerups = new List<Powerup>();

                data = CLZF2.Decompress(data);

                using (MemoryStream memstream = new MemoryStream(data)) {
                    using (BinaryReader reader = new BinaryReader(memstream)) {
                        int controllerCount = reader.ReadInt32();
                        for (int i = 0; i < controllerCount; ++i) {
                            RemoteClientController controller = RemoteClientController.CreateDeserialized(reader, session);
                            session.AddController(controller);
                        }

                        int foodCount = reader.ReadInt32();
                        for (int i = 0; i < foodCount; ++i) {
                            int key = reader.ReadInt32();
                            bool isTriangle = reader.ReadBoolean();
                            if (isTriangle) {
                                session.UnitManager.SpawnTriangle(key, reader);
                            }
                            else {
                                session.UnitManager.SpawnFood(key, reader);
                            }
                        }

                        int powerupsCount = reader.ReadInt32();
                        for (int i = 0; i < powerupsCount; ++i) {
                            int key = reader.ReadInt32();
                            powerups.Add(session.UnitManager.SpawnPowerup(key, reader));
                        }
                    }
                }

                // Food finalizes first, then controllers and then powerups, all against the fully
                // populated unit manager.
                foreach (var food in session.UnitManager.AllFood.Values) {
                    food.FinalizeDeserialization(session.UnitManager);
                }

                foreach (var cont in session.Controllers.Values) {
                    cont.FinalizeDeserialization(session.UnitManager);
                }

                foreach (var pup in powerups) {
                    pup.FinalizeDeserialization(session.UnitManager);
                }

                // Runs last, after every synced unit has been spawned and finalized.
                session.UnitManager.ClearUnregisteredUnits();
                return TicksOnCreation;
            }
        }
    }
