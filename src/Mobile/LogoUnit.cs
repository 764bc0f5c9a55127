/*
 * A UI element with a pulsing radius and a colour that other code reads and drives. Awake caches
 * its RectTransform and the first RawImage and TMP_Text found on it or its children. Color applies
 * to the text when it has content and to the image otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;

namespace Mobile
{
    public class LogoUnit : MonoBehaviour
    {

        public float variance;
        public float speed;
        public float offset;
        public float r;

        public float x {
            get { return RectTransform.anchoredPosition.x; }
        }
        public float y {
            get { return RectTransform.anchoredPosition.y; }
        }

        /// <summary>
        /// Null when no TMP_Text was found in Awake.
        /// </summary>
        public string text {
            get {
                if(Text != null) {
                    return Text.text;
                } else {
                    return null;
                }
            }
        }

        /// <summary>
        /// The radius swings around r by up to half of variance, phase-shifted by offset seconds;
        /// e.g. r=10, variance=4 gives v between 8 and 12, so 64 to 144 squared.
        /// </summary>
        public float GetRadiusSquared() {
            float v = r + 0.5f * (variance * Mathf.Sin((Time.time + offset) * speed));
            return v * v;
        }

        public RectTransform RectTransform { get; set; }
        public RawImage Image { get; set; }
        public TMP_Text Text { get; set; }
        /// <summary>
        /// With empty or missing text this falls back to Image, which must then exist.
        /// </summary>
        public Color Color {
            get {
                if(String.IsNullOrEmpty(text)) {
                    return Image.color;
                } else {
                    return Text.color;
                }
            } set {
                if(String.IsNullOrEmpty(text)) {
                    Image.color = value;
                } else {
                    Text.color = value;
                }
            }
        }

        private void Awake() {
            this.RectTransform = this.gameObject.GetComponent<RectTransform>();
            this.Image = this.gameObject.GetComponentInChildren<RawImage>();
            this.Text = this.gameObject.GetComponentInChildren<TMP_Text>();
        }

    }
}
