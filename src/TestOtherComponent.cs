/*
 * A Unity component with no members; attaching it adds no behavior.
 */
using UnityEngine;

public class TestOtherComponent : MonoBehaviour
{
    #region MonoBehaviour implementation

    #endregion
}
