/*
 * Serves as the base for centred GUILayout windows. Each instance takes a window ID in Awake from
 * a shared counter. OnGUI centres a window of the given Width and Height and hands its contents to
 * HandleWindowFunction.
 */
using UnityEngine;

namespace UI
{
	public abstract class SimpleWindow : MonoBehaviour
	{
		public virtual string TitleText {
			get;
			protected set;
		}

		protected virtual float Width {
			get {
				return 400f;
			}
		}

		protected virtual float Height {
			get {
				return 0f;
			}
		}

		protected virtual bool ExpandHeight {
			get {
				return true;
			}
		}

		protected virtual bool ExpandWidth {
			get {
				return false;
			}
		}

		private static int idCounter;

		protected int windowID;

		public virtual void Dispose() {
			GameObject.Destroy (this.gameObject);
		}

		protected virtual void Awake () {
			windowID = idCounter;
			// Window IDs must differ between windows drawn together, so each instance takes the
			// next counter value.
			idCounter++;
			return;
		}

		private void OnGUI () {
			// Example: the default width of 400 on a 1920-pixel-wide screen puts the left edge at
			// 760.
			Rect windowRect = new Rect (Screen.width / 2 - (Width / 2f), Screen.height / 2 - (Height / 2f), Width, Height);
			GUILayout.Window (windowID, windowRect, HandleWindowFunction, TitleText, GUILayout.Height(Height), GUILayout.Width(Width));
		}

		protected virtual void HandleWindowFunction(int id) {
		}
	}
}
