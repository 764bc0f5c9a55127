using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mobile
{
	[ExecuteInEditMode]
	public class InputFieldLayout : MonoBehaviour, IThemeElement
	{
		public TMP_InputField InputField;
		public bool ManualColor;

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
			// Overwrites the whole ColorBlock, so fade duration falls back to ColorBlock defaults.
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

			// Index 1 assumes the second TMP_Text child is the one to tint; fewer than two
			// children throws.
			InputField.GetComponentsInChildren<TMP_Text>()[1].color = Theme.CoreColor;

			// Runs on every SetColor call, so each enable or theme update first removes the
			// listeners it added before.
			InputField.onSelect.RemoveListener(OnSelect);
			InputField.onSelect.AddListener(OnSelect);
			InputField.onDeselect.RemoveListener(OnDeselect);
			InputField.onDeselect.AddListener(OnDeselect);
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
