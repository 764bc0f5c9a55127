/*
 * Unity component with empty Start and Update; attaching it adds nothing.
 */
using UnityEngine;

public class SimpleGameOptionsTab : MonoBehaviour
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
