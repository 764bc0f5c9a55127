using UnityEngine;

namespace Util
{
    /// <summary>
    /// Colours as hex text and rich-text tags
    /// </summary>
    public static class ColorHelper
    {
        /// <summary>
        /// "#RRGGBB" of the colour, alpha left out.
        /// </summary>
        public static string ColorToHex(Color color)
        {
            return "#" + Byte(color.r).ToString("X2") + Byte(color.g).ToString("X2") + Byte(color.b).ToString("X2");
        }

        public static string EncloseRichTextColor(string text, Color color)
        {
            return "<color=" + ColorToHex(color) + ">" + text + "</color>";
        }

        private static int Byte(float channel)
        {
            return Mathf.RoundToInt(Mathf.Clamp01(channel) * 255);
        }
    }
}
