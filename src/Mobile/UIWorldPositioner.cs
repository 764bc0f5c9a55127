using UnityEngine;

namespace Mobile
{
  /// <summary>
  /// Places a canvas element over a world position, as the main camera sees it.
  /// </summary>
  public static class UIWorldPositioner
  {
    public static void PositionElement(RectTransform element, RectTransform parent, BaseUnit unit)
    {
      PositionElement(element, parent, unit.Position);
    }

    /// <summary>
    /// The parent is taken to cover the whole screen, so a screen point maps onto it by the ratio
    /// of the parent's size to the screen's.
    /// </summary>
    public static void PositionElement(RectTransform element, RectTransform parent, Vector3 worldPos)
    {
      Vector3 screen = Camera.main.WorldToScreenPoint(worldPos);
      Rect rect = parent.rect;
      element.localPosition = new Vector3(rect.xMin + rect.width * screen.x / Screen.width, rect.yMin + rect.height * screen.y / Screen.height, 0f);
    }
  }
}
