/*
 * Blur kernel sizes to choose from: Small, Medium and Big.
 */
using UnityEngine;

namespace SuperBlur {
    public enum BlurKernelSize {
        Small,
        Medium,
        Big
    }
}
