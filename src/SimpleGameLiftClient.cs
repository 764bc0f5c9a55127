/*
 * An empty Unity component whose Start and Update do nothing.
 */
using UnityEngine;
using UnityEngine.Events;


public class SimpleGameLiftClient : MonoBehaviour
{
    #region MonoBehaviour implementation

    void Start()
    {
        
    }

    void Update()
    {
        
    }

    #endregion
}
