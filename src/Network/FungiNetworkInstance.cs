/*
 * Abstract base for network endpoints: subclasses supply the port, the state-sync size limit and
 * handler registration, while this class reports health and announces its own destruction.
 */
using Network;
using UnityEngine.Networking;

namespace Network
{
    public abstract class FungiNetworkInstance : FungiLogger
    {
        public System.Action<FungiNetworkInstance> WillDestroy;
        protected int successiveFailedMessageCount = 0;
        /// <summary>
        /// Healthy while the counter is below 100; only this class and subclasses can change it,
        /// and at 100 this turns false.
        /// </summary>
        public bool IsHealthy
        {
            get { return successiveFailedMessageCount < 100; }
        }

        public abstract int BasePort { get; }
        public abstract int StateSyncMaxBytesPerMessage { get; }
        public abstract void RegisterHandler(short msgType, NetworkMessageDelegate handler);
        public abstract void UnregisterAll();
        public abstract void UnregisterHandler(short msgType);

        protected virtual void OnDestroy()
        {
            WillDestroy?.Invoke(this);
        }
    }
}
