/*
 * Serves as the base for panels that SimpleLayout draws; it registers on Start, unregisters on
 * destroy and subclasses override OnDrawGUI.
 */
using UnityEngine;

namespace UI
{
	public class SimpleMenu : MonoBehaviour
	{

		protected virtual void Start () {
			SimpleLayout.Instance.RegisterSimpleMenu (this);
		}

		protected virtual void OnDestroy () {
			if (SimpleLayout.Instance != null) {
				SimpleLayout.Instance.UnregisterSimpleMenu (this);
			}
		}

		public virtual void OnDrawGUI() {

		}
	}
}
