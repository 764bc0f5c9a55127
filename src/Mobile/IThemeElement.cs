/*
 * Themed element that recolors in OnColorUpdate and exposes an instance ID.
 */
using UnityEngine;

namespace Mobile {
    public interface IThemeElement {
        void OnColorUpdate();
        int GetInstanceID();
    }
}
