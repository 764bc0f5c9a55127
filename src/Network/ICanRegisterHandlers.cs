/*
 * Declares a class with two private generic handler methods whose bodies are empty, so neither
 * does anything.
 */
using UnityEngine.Events;
using UnityEngine.Networking;

namespace Network
{
    public class ICanRegisterHandlers
    {
        private void RegisterHandler<T>(UnityAction<T> handler)
        {

        }

        private void UnregisterHandler<T>()
        {

        }
    }

}
