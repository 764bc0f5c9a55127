using UnityEngine;
using System.Collections.Generic;

namespace UI
{
	public class SimpleLayout : MonoBehaviour {
		private static SimpleLayout _instance;
		private static bool isDestroyed;
		/// <summary>
		/// Created lazily on first access; after the layout is destroyed it returns null for good,
		/// so SimpleMenu.OnDestroy does not create a new one at shutdown.
		/// </summary>
		public static SimpleLayout Instance {
			get {
				if (isDestroyed) {
					return null;
				} else if (_instance == null) {
					var go = new GameObject ("SimpleLayout");
					go.AddComponent<SimpleLayout> ();
				}
				return _instance;
			}
		}

		private List<SimpleMenu> simpleMenus = new List<SimpleMenu>();

		public static float BottomOffset { get; set; }

		private void Awake () {
			// A duplicate removes itself and leaves the first instance in place.
			if (_instance != null) {
				Destroy (gameObject);
				return;
			}
			_instance = this;
		}

		private void OnDestroy () {
			// A duplicate that Awake destroyed leaves the first layout in place.
			if (_instance == this) {
				isDestroyed = true;
			}
		}

		public void RegisterSimpleMenu(SimpleMenu menu) {
			simpleMenus.Add (menu);
		}

		public void UnregisterSimpleMenu(SimpleMenu menu) {
			simpleMenus.Remove (menu);
		}

		/// <summary>
		/// Stacks the registered menus at the bottom right, above the chat line's BottomOffset.
		/// </summary>
		private void OnGUI () {
			GUILayout.BeginArea (new Rect (Screen.width - 210f, 10f, 200f, Screen.height - 20f - BottomOffset));
			GUILayout.FlexibleSpace ();
			for (int i = 0; i < simpleMenus.Count; ++i) {
				simpleMenus [i].OnDrawGUI ();
			}
			GUILayout.EndArea ();
		}
	}
}
