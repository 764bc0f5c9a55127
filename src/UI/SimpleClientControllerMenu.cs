/*
 * Provides a menu that draws nothing, registered in SimpleLayout through its SimpleMenu base. It
 * keeps a remote player controller and destroys its own object when that controller raises
 * WillDestroy.
 */
using UnityEngine;
using Network;

namespace UI
{
	public class SimpleClientControllerMenu : SimpleMenu
	{
		private RemoteClientPlayerController player;
		private NetworkClientSession clientSession;

		public static SimpleClientControllerMenu Create(RemoteClientPlayerController player, NetworkClientSession clientSession) {
			GameObject go = new GameObject ("SimpleClientControllerMenu");
			SimpleClientControllerMenu menu = go.AddComponent<SimpleClientControllerMenu> ();
			menu.Init (player, clientSession);
			return menu;
		}

		private void Init (RemoteClientPlayerController player, NetworkClientSession clientSession) {
			Debug.Log ("Simpleclientcontroller menu init");
			this.player = player;
			this.clientSession = clientSession;
			player.WillDestroy += onControllerWillDestroy;
		}

		private void onControllerWillDestroy (FungiController fungiController) {
			Debug.Log ("Destroying simpleclientcontroller menu");
			Destroy (gameObject);
		}

		/// <summary>
		/// The base call unregisters the menu from the layout; the unsubscribe after it removes the
		/// handler added in Init.
		/// </summary>
		protected override void OnDestroy () {
			base.OnDestroy ();
			if (player != null) {
				player.WillDestroy -= onControllerWillDestroy;
			}
		}

		public override void OnDrawGUI() {
		}
	}
}
