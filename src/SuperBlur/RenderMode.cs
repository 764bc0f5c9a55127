/*
 * Render mode options for the blur: Screen, UI and OnlyUI.
 */
using UnityEngine;

namespace SuperBlur {
    public enum RenderMode {
        Screen,
        UI,
        OnlyUI
    }
}
