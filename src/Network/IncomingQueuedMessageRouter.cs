/*
 * Holds game-state messages back and releases them strictly by their Order number. The overridden
 * On* methods add each message to a list and, once Activate has run, try to drain it. Draining
 * invokes only the message whose Order equals the expected index, then advances that index, so a
 * message that arrives early waits until the gap before it is filled. While a gap exists, a
 * timeout coroutine polls the queue every frame and raises OnTimeOut if the gap lasts too long.
 * Activate also replays the backlog gathered before activation, reporting the tick difference
 * before each message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;
using static Network.Commands;
using Network;


namespace Network {
    /// <summary>
    /// Messages that are not overridden here, such as chat, access and hall-of-fame messages, still
    /// go straight through the base router without being queued.
    /// </summary>
    public class IncomingQueuedMessageRouter : IncomingMessageRouter, ICanHandleQueuedMessage {
        /// <summary>
        /// Uses the same two-step construction as the base Create. This static method hides the
        /// base one, so the component it adds is this subclass.
        /// </summary>
        public static IncomingQueuedMessageRouter Create (
                NetworkSession session,
                FungiNetworkInstance clientOrServer,
                ISessionEvents sessionEvents,
                ITerrainEvents boundaryEvents,
                IUnitEvents unitEvents
                )
        {
           GameObject go = new GameObject("QueuedMessageRouter");
            IncomingQueuedMessageRouter router = go.AddComponent<IncomingQueuedMessageRouter>();
            router.Init(session, clientOrServer);
            router.Init(sessionEvents, boundaryEvents, unitEvents);

            return router;
        }

        /// <summary>
        /// Until this runs, active is false and every On* override only buffers. firstQueueOrder
        /// becomes the next expected Order, and any buffered message with a lower Order is
        /// discarded. The sinks passed here replace those given to Init.
        /// </summary>
        public void Activate (
            ISessionEvents sessionEvents,
            ITerrainEvents boundaryEvents,
            IUnitEvents unitEvents,
            int firstQueueOrder,
            int startTicks,
            int endTicks,
            UnityAction<int> tick,
            UnityAction<bool> finish) {

            this.sessionEvents = sessionEvents;
            this.boundaryEvents = boundaryEvents;
            this.unitEvents = unitEvents;
            this.orderIndex = firstQueueOrder;
            this.startTicks = startTicks;
            this.tickCallback = tick;
            this.finishCallback = finish;
            this.endTicks = endTicks;

            // Remove old covered queue messages.
            for (var i = messageQueue.Count - 1; i >= 0 ; i--)
            {
                // The loop walks backwards so that RemoveAt never shifts entries it has not yet
                // visited.
                if (messageQueue[i].Order < firstQueueOrder)
                {
                    clientOrServer.LogWarning($"Discarded old queue message: {messageQueue[i].Order} - {messageQueue[i].GetType()}");
                    messageQueue.RemoveAt(i);
                }
            }

            // Live draining starts here. The replay's result goes to the finish callback: true
            // when the backlog emptied, false when the pass limit was hit.
            active = true;
            // Handle queue until it is empty
            finishCallback(handleUntilEmpty());
        }

        /// <summary>
        /// Number of seconds a gap in Order may last before OnTimeOut is raised.
        /// </summary>
        public float TimeOut { get; set; } = 10.0f;
        /// <summary>
        /// Unsorted buffer. The right order comes from scanning for the expected Order, not from a
        /// message's position in the list.
        /// </summary>
        private List<IQueuedMessage> messageQueue = new List<IQueuedMessage> ();

        // Time to time tick system
        private UnityAction<int> tickCallback;
        private UnityAction<bool> finishCallback;
        /// <summary>
        /// startTicks seeds the tick accumulator for the replay. endTicks is the target the replay
        /// advances to after its last message.
        /// </summary>
        private int startTicks;
        private int endTicks;

        /// <summary>
        /// Raised by queueTimeout when a gap outlasts TimeOut.
        /// </summary>
        public System.Action OnTimeOut;

        //The message order is not guaranteed, this class handles this
        private int orderIndex = 0;

        /// <summary>
        /// False until Activate runs. While it is false, the On* overrides only buffer.
        /// </summary>
        private bool active;

        /// <summary>
        /// Replays the backlog. tickAcc starts at startTicks and becomes each message's Ticks after
        /// that message is invoked. With startTicks 100 and messages at Ticks 105 and 105, the
        /// callback receives 5 and then 0; with endTicks 120 it then receives a final 15. If a gap
        /// stops progress, passes keeps rising with the queue unchanged until it passes 10000, when
        /// the remaining types are logged and false is returned.
        /// </summary>
        private bool handleUntilEmpty() {
            var tickAcc = startTicks;
            var passes = 0;
            while (messageQueue.Count > 0) {
                passes++;
                handleQueue(qMsg => {
                    // The difference from the previous message is reported through tickCallback
                    // before the message itself is invoked.
                    var msgTick = qMsg.Ticks - tickAcc;
                    tickCallback(msgTick);
                    if (qMsg != null)
                        qMsg.Invoke(this);
                    tickAcc += msgTick;
                });
                if (passes > 10000) {
                    clientOrServer.LogError("TOTALTICKS EXCEEDED");
                    foreach(var queuedMessage in messageQueue)
                        clientOrServer.LogWarning(queuedMessage.GetType().ToString());
                    return false;
                }
            }
            //No more message in queue, now we should wait until
            // we have reached ticks to advance to the end.
            Debug.Log("End tick diff: " + (endTicks - tickAcc));
            // Clamped at zero, so a message later than endTicks never produces a negative tick.
            tickCallback(Mathf.Max(0, endTicks-tickAcc));
            return true;
        }

        /// <summary>
        /// Only buffers. Each caller decides whether to drain afterwards.
        /// </summary>
        private void enqueue(IQueuedMessage msg) {
            messageQueue.Add(msg);
        }

        /// <summary>
        /// Waits a random 0.1 to 2 seconds before buffering and draining, so messages land in
        /// shuffled order and go through the reordering path.
        /// </summary>
        private IEnumerator delaySimEnqueue(IQueuedMessage queuedMessage) {
            //Lets simulate shit coonection
            yield return new WaitForSeconds(UnityEngine.Random.Range(0.1f, 2.0f));

            messageQueue.Add(queuedMessage);

            handleQueue();
        }

        /// <summary>
        /// Live drain used by the overrides and by the timeout. Any exception from a sink is caught
        /// and handed to networkSession.OnQueueError. The replay in handleUntilEmpty calls the
        /// inner overload directly, so its exceptions propagate out of Activate.
        /// </summary>
        private void handleQueue () {
            try {
                handleQueue (qMsg => {
                    if (qMsg != null)
                        qMsg.Invoke(this);
                });
            } 
            catch (Exception e) {
                networkSession.OnQueueError(e);
            }
        }

        /// <summary>
        /// Each outer iteration scans for the message whose Order equals orderIndex, invokes and
        /// removes it, increments the index and scans again. With queued orders 7, 5 and 6 and
        /// orderIndex 5, it invokes 5, 6 and 7 and leaves orderIndex at 8. With orders 7 and 6 and
        /// orderIndex 5, nothing runs and the wait logic starts. When two messages share an Order,
        /// only one is invoked, and the leftover copy can be dropped by the discard loop when a
        /// wait begins.
        /// </summary>
        private void handleQueue(UnityAction<IQueuedMessage> onInvoke) {
            //At this point we should always only have to go through the queue once, since
            //a message can only be received AFTER the ones earlier in the queue has arrived,
            //and invoking messages should never result in a new message.
            bool foundNextQueue = false;

            while(messageQueue.Count > 0) {
                foundNextQueue = false;

                for (var i = messageQueue.Count - 1; i >= 0 ; i--)
                {
                    var queueMsg = messageQueue[i];
                    //Invoke event in correct order
                    if (queueMsg.Order == orderIndex) {
                        onInvoke(queueMsg);
                        messageQueue.RemoveAt(i);
                        foundNextQueue = true;
                        orderIndex += 1;
                        break;
                    }
                }

                if (!foundNextQueue) {
                    break;
                }
            }

            //If we end up here, we can still have messages in the queue,
            //this means the message(s) are out of order and we must wait
            //for the correct message first. We then starts a timeout coroutine.
            if(messageQueue.Count > 0 && !isWaitingForOrder){
                // Starting a wait restarts the timeout coroutine from zero. Later calls made while
                // isWaitingForOrder is set leave the running timer alone.
                clientOrServer.LogWarning($"Message received is not in order, starting timeout ({TimeOut}), expecting: {orderIndex}");
                if (timeOutRoutine != null) {
                    StopCoroutine(timeOutRoutine);
                    timeOutRoutine = null;
                }
                isWaitingForOrder = true;
                timeOutRoutine = StartCoroutine(queueTimeout(TimeOut));

                // Remove old covered queue messages.
                for (var i = messageQueue.Count - 1; i >= 0 ; i--)
                {
                    // orderIndex only grows, so entries below it can never match again and are
                    // dropped. If that empties the queue, the block below ends the wait in the
                    // same call.
                    if (messageQueue[i].Order < orderIndex)
                    {
                        clientOrServer.LogWarning($"Wanting to discard old queue message: {messageQueue[i].Order} - {messageQueue[i].GetType()}");
                        messageQueue.RemoveAt(i);
                    }
                }
            }
            
            //At this point we might have messages left in queue, with higher index than expected.
            //If we are waiting for old queue order, but the queue is now empty, we should halt the waiting
            if (isWaitingForOrder && messageQueue.Count == 0) {
                // Reached once the gap is filled and every buffered message has run, or once the
                // discard loop has emptied the queue.
                clientOrServer.LogRecovery("Message queue resolved!");
                if (timeOutRoutine != null) {
                    StopCoroutine(timeOutRoutine);
                }
                timeOutRoutine = null;
                isWaitingForOrder = false;
            }
        }

        /// <summary>
        /// Handle to the running timeout, kept so it can be stopped when the queue resolves or a
        /// new wait begins.
        /// </summary>
        private Coroutine timeOutRoutine;
        private bool isWaitingForOrder;

        /// <summary>
        /// Polls handleQueue once per frame while adding up Time.deltaTime. If the queue resolves,
        /// handleQueue stops this coroutine, so reaching the end means the gap lasted at least
        /// timeout seconds. At 60 frames per second with a timeout of 10, about 600 polls happen
        /// before OnTimeOut.
        /// </summary>
        private IEnumerator queueTimeout(float timeout) {
            isWaitingForOrder = true;
            var waited = 0.0f;
            while (waited < timeout) {
                waited += Time.deltaTime;
                yield return null;
                handleQueue();
            }
            timeOutRoutine = null;
            clientOrServer.LogError("Message queue timed out!");
            OnTimeOut?.Invoke();
        }

//-----------------------------------------------Move Message Interface Overrides
        public override void OnSpawnFood(SpawnFoodMsg msg) {
            // Each override buffers first and drains only after Activate. The message object
            // itself is invoked later, with its Order deciding when.
            enqueue(msg);
            if (active)
                handleQueue();
        }
        public override void OnSpawnTriangle(SpawnTriangleMsg msg) {
            enqueue(msg);
            if (active)
                handleQueue();
        }
        public override void OnSpawnPowerup(SpawnPowerupMsg msg) {
            enqueue(msg);
            if (active)
                handleQueue();
        }
        public override void OnPowerupStateChange(PowerupStateChangeMsg msg) {
            enqueue(msg);
            if (active)
                handleQueue();
        }
        public override void OnBaseUnitDestroy(BaseUnitDestroyMsg msg) {
            enqueue(msg);
            if (active)
                handleQueue();
        }

        public override void OnRectifyEnergy(RectifyEnergyMsg msg) {
            enqueue(msg);
            if (active)
                handleQueue();
        }
        public override void OnRectifyMulEnergy(RectifyMulEnergyMsg msg) {
            enqueue(msg);
            if (active)
                handleQueue();
        }

        public override void OnRectBoundaryChange(PetriRadiusChangeMsg msg) {
            enqueue(msg);
            if (active)
                handleQueue();
        }

        //REMOTE CONTROL INTERFACE
        public override void OnKillFungi(Bidirectional.KillFungiMsg msg) {
            enqueue(msg);
            if (active)
                handleQueue();
        }
        public override void OnSpawnFungi(Bidirectional.SpawnFungiMsg msg) {
            enqueue(msg);
            if (active)
                handleQueue();
        }
        public override void OnSpawnOptions(Bidirectional.SpawnOptionsMsg msg) {
            enqueue(msg);
            if (active)
                handleQueue();
        }
        public override void OnInvertAxon(Bidirectional.InvertAxonMsg msg) {
            enqueue(msg);
            if (active)
                handleQueue();
        }
        public override void OnDetachAxon(Bidirectional.DetachAxonMsg msg) {
            enqueue(msg);
            if (active)
                handleQueue();
        }
        public override void OnUpgradeNodeRange(Bidirectional.UpgradeNodeRangeMsg msg) {
            enqueue(msg);
            if (active)
                handleQueue();
        }
        public override void OnBurst(Bidirectional.BurstMsg msg) {
            enqueue(msg);
            if (active)
                handleQueue();
        }
        public override void OnAnchor(Bidirectional.AnchorMsg msg) {
            enqueue(msg);
            if (active)
                handleQueue();
        }
        public override void OnChangeColor(Bidirectional.ChangeColorMsg msg) {
            enqueue(msg);
            if (active)
                handleQueue();
        }
		public override void OnNewRemoteController(NewRemoteControllerMsg msg) {
            enqueue(msg);
            if (active)
                handleQueue();
        }
		public override void OnRemovedRemoteController(RemovedRemoteControllerMsg msg) {
            enqueue(msg);
            if (active)
                handleQueue();
        }

        //Queued Messages Interfaces:
        public void QOnSpawnFood(SpawnFoodMsg msg) {
            // These methods receive messages at invoke time. Unlike the base On* methods, they do
            // not null-check the sinks, so the sinks must already be set by Init or Activate.
            unitEvents.OnSpawnFood(msg);
        }
        public void QOnSpawnTriangle(SpawnTriangleMsg msg) {
            unitEvents.OnSpawnTriangle(msg);
        }
        public void QOnSpawnPowerup(SpawnPowerupMsg msg) {
            unitEvents.OnSpawnPowerup(msg);
        }
        public void QOnPowerupStateChange(PowerupStateChangeMsg msg) {
            unitEvents.OnPowerupStateChange(msg);
        }

        public void QOnPetriRadiusChange(PetriRadiusChangeMsg msg) {
            boundaryEvents.OnPetriRadiusChange(msg);
        }

        public void QOnBaseUnitDestroy(BaseUnitDestroyMsg msg) {
            unitEvents.OnBaseUnitDestroy(msg);
        }
        public void QRectifyEnergy(RectifyEnergyMsg msg) {
            unitEvents.OnRectifyEnergy(msg);
        }
        public void QRectifyMulEnergy(RectifyMulEnergyMsg msg) {
            unitEvents.OnRectifyMulEnergy(msg);
        }
		public void QOnNewRemoteController(NewRemoteControllerMsg msg) {
            sessionEvents.OnNewRemoteController(msg);
        }
		public void QOnRemovedRemoteController(RemovedRemoteControllerMsg msg) {
            sessionEvents.OnRemovedRemoteController(msg);
        }
        
        /// <summary>
        /// Controller messages look up their target through getController when invoked, after every
        /// message with a lower Order has already run.
        /// </summary>
        public void QOnKillFungi(Bidirectional.KillFungiMsg msg) {
			getController(msg).OnKill(msg);
        }
        public void QOnSpawnFungi(Bidirectional.SpawnFungiMsg msg) {
			getController(msg).OnSpawnFungi(msg);
        }
        public void QOnSpawnOptions(Bidirectional.SpawnOptionsMsg msg) {
			getController(msg).OnSpawnOptions(msg);
        }
        public void QOnInvertAxon(Bidirectional.InvertAxonMsg msg) {
			getController(msg).OnInvertAxon(msg);
        }
        public void QOnDetachAxon(Bidirectional.DetachAxonMsg msg) {
			getController(msg).OnDetachAxon(msg);
        }
        public void QOnBurst(Bidirectional.BurstMsg msg) {
			getController(msg).OnBurst(msg);
        }
        public void QOnAnchor(Bidirectional.AnchorMsg msg) {
			getController(msg).OnAnchor(msg);
        }
        public void QOnChangeColor(Bidirectional.ChangeColorMsg msg) {
			getController(msg).OnChangeColor(msg);
        }
        public void QOnUpgradeNodeRange(Bidirectional.UpgradeNodeRangeMsg msg) {
			getController(msg).OnUpgradeNodeRange(msg);
        }
    }
}
