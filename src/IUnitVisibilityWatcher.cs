/*
 * Notified with the new visibility flag when a unit's visibility changes.
 */
using UnityEngine;

public interface IUnitVisibilityWatcher {
    void OnUnitVisibilityChange(bool vis);
}
