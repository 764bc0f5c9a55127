/*
 * Applies Theme colors to a legacy UnityEngine.UI.InputField and filters each typed character
 * through Util.Misc.RemoveEmojis, using onValidateInput hooked in Awake. SetColor runs in Start,
 * on every enable and on theme updates. It does nothing when ManualColor is set.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mobile
{
	/// <summary>
	/// With this attribute Start and OnEnable also run in the editor, so the theme colors show in
	/// edit mode.
	/// </summary>
	[ExecuteInEditMode]
	public class InputFieldLayout2 : MonoBehaviour, IThemeElement
	{
		public UnityEngine.UI.InputField InputField;
		public bool ManualColor;

		void Awake() {
			InputField.onValidateInput += onValidate;
		}

		char onValidate(string text, int charIndex, char addedChar) {
			return Util.Misc.RemoveEmojis(addedChar);
		}

		void Start() {
			SetColor();
			Theme.RegisterThemeElement(this);
		}

		void OnDestroy() {
			Theme.UnRegisterThemeElement(this);
		}

		private void OnEnable() {
			SetColor();
		}

		private void SetColor() {
			if (ManualColor) {
				return;
			}
			InputField.colors = new ColorBlock() {
				colorMultiplier = 1,
				disabledColor = Theme.ButtonGrayColor,
				normalColor = Theme.CoreColor,
				pressedColor = Theme.CoreColor,
				highlightedColor = Theme.CoreColor,
				selectedColor = Theme.CoreColor
			};
			InputField.caretColor = Theme.ButtonGrayColor;
			InputField.selectionColor = Theme.ButtonGrayColor;

			// Index 1 is the second Text found on the field and its children, so at least two Text
			// components must exist.
			InputField.GetComponentsInChildren<UnityEngine.UI.Text>()[1].color = Theme.CoreColor;
		}

		private void ValidateInput(UnityEngine.UI.InputField input) {
			input.text = Util.Misc.RemoveEmojis(input.text);
		}

		public void OnColorUpdate() {
			SetColor();
		}

		private void OnSelect(string text) {
			Ads.BottomAdManager.Instance.OnMobileKeyboardOpen();
		}

		private void OnDeselect(string text) {
			Ads.BottomAdManager.Instance.OnMobileKeyboardClose();
		}
	}
}
