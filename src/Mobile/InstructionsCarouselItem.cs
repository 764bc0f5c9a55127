/*
 * One carousel slide that tints its optional image layers from Theme and matches its width to the
 * viewport. ColorLayer gets CoreColor. InvertColorLayer gets the RGB inverse at half alpha, so a
 * core of (0.2, 0.6, 1, 1) gives (0.8, 0.4, 0, 0.5).
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Mobile {
	public class InstructionsCarouselItem : MonoBehaviour, IThemeElement
	{
		public Image ColorLayer;
		public Image NoColorLayer;
		public Image InvertColorLayer;

		public LayoutElement MyLayoutElement;
		public RectTransform ViewportRT;

		// Start is called before the first frame update
		void Start()
		{
			UpdateColors();
			UpdateSize();
			Theme.RegisterThemeElement(this);
		}

		void OnDestroy()
		{
			Theme.UnRegisterThemeElement(this);
		}

		private void UpdateSize() {
			StartCoroutine(_updateSize());
		}

		private IEnumerator _updateSize() {
			// Waits until the end of the frame so ViewportRT has its laid-out width before it is
			// copied into preferredWidth.
			yield return new WaitForEndOfFrame();
			MyLayoutElement.preferredWidth = ViewportRT.rect.width;
		}

		private void UpdateColors() {
			if (ColorLayer != null) {
				ColorLayer.color = Theme.CoreColor;
			}
			if (InvertColorLayer != null) {
				InvertColorLayer.color = new Color(1 - Theme.CoreColor.r, 1 - Theme.CoreColor.g, 1 - Theme.CoreColor.b, 0.5f * Theme.CoreColor.a);
			}
		}

		public void OnColorUpdate() {
			UpdateColors();
		}
	}
}
