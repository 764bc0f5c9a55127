/*
 * A networked Session base that mirrors every added controller into a key-indexed map of
 * remote-event interfaces and holds the incoming message router.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Network {
    public abstract class NetworkSession : Session {

        protected Dictionary<int, IRemoteClientControllerEvents> remoteControllerEvents = new Dictionary<int, IRemoteClientControllerEvents>();

        public Dictionary<int, IRemoteClientControllerEvents> RemoteControllers {
            get { return remoteControllerEvents; }
        }

        public DateTime StartUpTime { get; protected set; }

        /// <summary>
        /// Controllers that do not implement IRemoteClientControllerEvents are rejected before the
        /// base add, so both maps hold the same keys. Dictionary.Add throws on a duplicate key.
        /// </summary>
        public override void AddController(FungiController controller) {
            var remoteEvents = controller as IRemoteClientControllerEvents;
            if(remoteEvents == null) {
                Debug.LogError("Can't add controller to this session because it doesn't implement IRemoteControllerEvents!");
                return;
            }
            base.AddController(controller);
            remoteControllerEvents.Add(controller.Key, remoteEvents);
        }

        public override void RemoveController(FungiController controller) {
            base.RemoveController(controller);
            remoteControllerEvents.Remove(controller.Key);
        }

        protected IncomingMessageRouter router;

        /// <summary>
        /// Default does nothing, and subclasses override it to react to queue processing
        /// exceptions.
        /// </summary>
        public virtual void OnQueueError(System.Exception e) {
        }
    }
}
