/*
 * Sprite settings: Show can be read and written, while the other members are write-only.
 */
using UnityEngine;

public interface ISprite {
    bool Show { get; set; }
    int RangeLevel { set; }
    bool UIQueue { set; }
    Color Color { set; }
}
