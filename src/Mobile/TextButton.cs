/*
 * Tints a button's caption with the theme's core colour, or the theme's gray while IsGray is set.
 * The button registers with the theme on Awake and unregisters on destroy, and OnColorUpdate
 * applies the colour.
 */
using TMPro;
using UnityEngine.UI;

namespace Mobile
{
	/// <summary>
	/// Button whose caption is tinted with the theme's core colour, or gray.
	/// </summary>
	public class TextButton : Button, IThemeElement
	{
		public bool IsGray;

		private TMP_Text text;

		protected override void Awake() {
			base.Awake();
			text = GetComponentInChildren<TMP_Text>();
			Theme.RegisterThemeElement(this);
		}

		protected override void OnEnable() {
			base.OnEnable();
			// Awake runs before the first OnEnable, so the caption is already found when it is
			// tinted here.
			OnColorUpdate();
		}

		protected override void OnDestroy() {
			base.OnDestroy();
			Theme.UnRegisterThemeElement(this);
		}

		public void SetIsGray(bool isGray) {
			IsGray = isGray;
			OnColorUpdate();
		}

		public void OnColorUpdate() {
			text.color = IsGray ? Theme.ButtonGrayColor : Theme.CoreColor;
		}
	}
}
