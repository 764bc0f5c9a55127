/*
 * Activate and Deactivate pass a fixed flag to SetActive, which compares activeSelf, the object's
 * own flag, so a child under an inactive parent still counts as changed.
 */
using UnityEngine;

namespace Util
{
    /// <summary>
    /// GameObject activation that reports whether the state changed
    /// </summary>
    public static class GO
    {
        public static bool Activate(this GameObject go)
        {
            return SetActive(go, true);
        }

        public static bool Deactivate(this GameObject go)
        {
            return SetActive(go, false);
        }

        public static bool SetActive(this GameObject go, bool active)
        {
            if (go.activeSelf == active)
                return false;
            // Instance methods win over extensions, so this calls Unity's GameObject.SetActive
            // rather than recursing.
            go.SetActive(active);
            return true;
        }
    }
}
