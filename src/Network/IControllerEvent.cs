/*
 * Event carrying a settable integer ControllerKey.
 */
namespace Network {
    public interface IControllerEvent {
        int ControllerKey { get; set; }
    }
}
