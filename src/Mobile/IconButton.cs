/*
 * A Unity UI Button that tints its child Image with Theme colors and swaps the colors while it is
 * pressed. The resting color is ButtonGrayColor when IsGray is set and CoreColor otherwise. A
 * press shows the opposite color and fires OnHold, and leaving the button restores the resting
 * color and fires OnEndHold. A click runs a 0.1 s coroutine that blends from the pressed color
 * back to rest. Theme registration in Start lets OnColorUpdate reapply the resting color after
 * theme changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Mobile
{
	public class IconButton : Button, IThemeElement
	{
		public bool IsGray;

		private Image Image;

		private Coroutine colorRoutine;

		[SerializeField]
		public ButtonHoldEvent OnHold = new ButtonHoldEvent();
		[SerializeField]
		public ButtonHoldEvent OnEndHold = new ButtonHoldEvent();

		protected override void Awake() {
			base.Awake();
			// Image is the first Image found on this object or its children, and every color write
			// below relies on it.
			Image = GetComponentInChildren<Image>();
		}

		protected override void Start() {
			base.Start();
			Image.color = IsGray ? Theme.ButtonGrayColor : Theme.CoreColor;
			Theme.RegisterThemeElement(this);
		}

		protected override void OnDestroy() {
			base.OnDestroy();
			Theme.UnRegisterThemeElement(this);
		}

		public override void OnPointerDown(PointerEventData eventData) {
			base.OnPointerDown(eventData);
			// A non-interactable button keeps its resting color and does not fire OnHold.
			if (!interactable) {
				return;
			}
			Image.color = IsGray ? Theme.CoreColor : Theme.ButtonGrayColor;
			OnHold.Invoke();
		}

		public override void OnPointerExit(PointerEventData eventData) {
			base.OnPointerExit(eventData);
			// OnEndHold fires on every exit, whether or not a press came before it.
			Image.color = IsGray ? Theme.ButtonGrayColor : Theme.CoreColor;
			OnEndHold.Invoke();
		}

		public override void OnPointerEnter(PointerEventData eventData) {
			base.OnPointerEnter(eventData);
		}

		public override void OnPointerClick(PointerEventData eventData) {
			// Stopping the running blend first keeps two coroutines from writing Image.color in
			// the same frame.
			if (colorRoutine != null) {
				StopCoroutine(colorRoutine);
			}
			colorRoutine = StartCoroutine(DoColor());
			base.OnPointerClick(eventData);
		}

		protected override void OnEnable() {
			base.OnEnable();
			Image.color = IsGray ? Theme.ButtonGrayColor : Theme.CoreColor;
		}

		private IEnumerator DoColor() {
			float t = 0;
			// The lerp factor t / 0.1 goes from 0 toward 1; at t = 0.05 the color sits halfway
			// between pressed and resting.
			while (t < 0.1f) {
				Image.color = Color.Lerp(IsGray ? Theme.CoreColor : Theme.ButtonGrayColor, IsGray ? Theme.ButtonGrayColor : Theme.CoreColor, t / 0.1f);
				t += Time.deltaTime;
				yield return null;
			}
			// The loop exits before the factor reaches 1, so the exact resting color is set here.
			Image.color = IsGray ? Theme.ButtonGrayColor : Theme.CoreColor;
			colorRoutine = null;
		}

		public void OnColorUpdate() {
			Image.color = IsGray ? Theme.ButtonGrayColor : Theme.CoreColor;
		}

		[Serializable]
		public class ButtonHoldEvent : UnityEvent {
		}
	}
}
