/*
 * Queued message with Order and Ticks that dispatches itself to a handler.
 */
namespace Network {
    public interface IQueuedMessage {
        int Order { get; set; }
        int Ticks { get; set; }
        void Invoke(ICanHandleQueuedMessage handler);
    }
}
