/*
 * Shows a centred window with a title, body text and a row of buttons. Clicking button i passes i
 * to the callback and destroys the dialog. With no buttons the dialog stays until Dispose is
 * called.
 */
using UnityEngine;
using UnityEngine.Events;

namespace UI
{
	public class SimpleDialog : SimpleWindow
	{
		public string BodyText {
			get;
			set;
		}

		private string[] buttons;
		private UnityEngine.Events.UnityAction<int> buttonCallback;

		public static SimpleDialog Create(string titleText, string bodyText, string[] buttons = null, UnityAction<int> buttonCallback = null) {
			GameObject go = new GameObject ("SimpleBusyDialog");
			SimpleDialog dialog = go.AddComponent<SimpleDialog> ();
			dialog.Init (titleText, bodyText, buttons, buttonCallback);
			return dialog;
		}

		/// <summary>
		/// The callback is cleared as well, so nothing is invoked while the object waits for its
		/// deferred destroy.
		/// </summary>
		public override void Dispose() {
			base.Dispose ();
			buttonCallback = null;
		}

		private void Init(string titleText, string bodyText, string[] buttons, UnityAction<int> buttonCallback) {
			TitleText = titleText;
			BodyText = bodyText;
			this.buttons = buttons;
			this.buttonCallback = buttonCallback;
		}

		protected override void HandleWindowFunction (int id) {
			GUILayout.BeginVertical (GUILayout.Width (Width), GUILayout.ExpandHeight (true));
			GUILayout.Space (8f);
			GUILayout.Label (BodyText);
			GUILayout.BeginHorizontal ();
			if (buttons != null) {
				for (int i = 0; i < buttons.Length; ++i) {
					if (GUILayout.Button (buttons [i])) {
						if (buttonCallback != null) {
							buttonCallback.Invoke (i);
						}
						// Destroy is deferred to the end of the frame, so the loop still lays out
						// the remaining buttons for this event.
						Destroy (gameObject);
					}
				}
			}
			GUILayout.EndHorizontal ();
			GUILayout.EndVertical ();
		}
	}
}
