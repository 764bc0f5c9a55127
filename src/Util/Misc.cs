using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Util
{
    /// <summary>
    /// Helpers without a better home
    /// </summary>
    public static class Misc
    {
        private static readonly System.Random random = new System.Random();

        public static string RandomId()
        {
            return Guid.NewGuid().ToString("N");
        }

        public static string FilenameCompatibleTimestring(DateTime time)
        {
            return time.ToString("yyyy-MM-dd_HH-mm-ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Emojis are surrogate pairs or symbols and dingbats (U+2600 to U+27BF); a removed char becomes '\0'.
        /// </summary>
        public static char RemoveEmojis(char c)
        {
            return IsEmoji(c) ? '\0' : c;
        }

        public static string RemoveEmojis(string text)
        {
            StringBuilder sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (!IsEmoji(c))
                    sb.Append(c);
            }
            return sb.ToString();
        }

        private static bool IsEmoji(char c)
        {
            return char.IsSurrogate(c) || (c >= '\u2600' && c <= '\u27BF') || c == '\uFE0F' || c == '\u200D';
        }

        /// <summary>
        /// Whether the screen position is over the UI object or one of its children.
        /// </summary>
        public static bool OnGameObject(Vector2 screenPos, GameObject go)
        {
            return OnGameObjects(screenPos, hit => hit.transform.IsChildOf(go.transform));
        }

        /// <summary>
        /// Whether any UI object under the screen position passes the predicate.
        /// </summary>
        public static bool OnGameObjects(Vector2 screenPos, Func<GameObject, bool> predicate)
        {
            PointerEventData pointer = new PointerEventData(EventSystem.current) { position = screenPos };
            List<RaycastResult> hits = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointer, hits);
            foreach (RaycastResult hit in hits)
            {
                if (predicate(hit.gameObject))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The screen rectangle of a RectTransform on a screen-space canvas.
        /// </summary>
        public static Rect RectTransformToScreenSpace(RectTransform transform)
        {
            Vector2 size = Vector2.Scale(transform.rect.size, transform.lossyScale);
            return new Rect((Vector2)transform.position - size * transform.pivot, size);
        }

        /// <summary>
        /// The dictionary's values in random order.
        /// </summary>
        public static IEnumerable<TValue> RandomDictionaryValues<TKey, TValue>(Dictionary<TKey, TValue> dictionary)
        {
            List<TValue> values = new List<TValue>(dictionary.Values);
            for (int i = values.Count - 1; i >= 0; i--)
            {
                int j = random.Next(i + 1);
                yield return values[j];
                values[j] = values[i];
            }
        }

        public static int HashVector2(Vector2 v)
        {
            return unchecked(v.x.GetHashCode() * 397 ^ v.y.GetHashCode());
        }
    }
}
