// The sprite of a node or food core: holds what its renderer sets on it (drawing is inert here).
using UnityEngine;

public class CoreSprite : MonoBehaviour, ISprite {
    private static Sprite _highResCircleSprite;
    public static Sprite HighResCircleSprite {
        get {
            if (_highResCircleSprite == null) _highResCircleSprite = Resources.Load<Sprite>("HighResCircle");
            return _highResCircleSprite;
        }
    }

    public bool Show { get; set; } = true;
    public int RangeLevel { get; set; }
    public bool UIQueue { get; set; }
    public bool Anchor { get; set; }
    public Color Color { get; set; } = Color.white;
}
