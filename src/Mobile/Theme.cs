/*
 * Holds the mobile core colour and the elements that follow it. The setter stores the new colour
 * first, so each element that reads CoreColor in OnColorUpdate sees the new value.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mobile
{
  /// <summary>
  /// Colours of the mobile interface. Setting CoreColor tells every registered element.
  /// </summary>
  public static class Theme
  {
    private static readonly Dictionary<int, IThemeElement> elements = new Dictionary<int, IThemeElement>();
    private static Color coreColor = new Color(0.2f, 0.7f, 0.4f, 1f);

    public static Color CoreColor
    {
      get => coreColor;
      set
      {
        coreColor = value;
        // A copy is walked so that an element which registers or unregisters in OnColorUpdate does
        // not change the dictionary mid-enumeration.
        foreach (var element in new List<IThemeElement>(elements.Values)) { element.OnColorUpdate(); }
      }
    }

    public static readonly Color ButtonGrayColor = new Color(0.8f, 0.8f, 0.8f, 1f);
    public static readonly Color LightGrayColor = new Color(0.6f, 0.6f, 0.6f, 1f);
    public static readonly Color DarkGrayColor = new Color(0.3f, 0.3f, 0.3f, 1f);
    public static readonly Color OffGrayColor = new Color(0.75f, 0.75f, 0.75f, 1f);
    public static readonly Color LineColor = new Color(0.9f, 0.9f, 0.9f, 1f);

    /// <summary>
    /// Keyed by instance ID, so registering the same element twice keeps one entry.
    /// </summary>
    public static void RegisterThemeElement(IThemeElement element) { elements[element.GetInstanceID()] = element; }

    public static void UnRegisterThemeElement(IThemeElement element) { elements.Remove(element.GetInstanceID()); }
  }
}
