// The sprite of an axon: holds what its renderer sets on it (drawing is inert here).
using UnityEngine;

public class AxonSprite : MonoBehaviour, ISprite {
    public bool Show { get; set; } = true;
    public int RangeLevel { get; set; }
    public bool UIQueue { get; set; }
    public Color Color { get; set; } = Color.white;
    public float Anchor { get; set; }
    public float Triangles { get; set; }
    public float TransportOffset { get; set; }
    public float Transporting { get; set; }
    public float Sharpness { get; set; }
}
