/*
 * Shows two test buttons: Restart reloads the test game, and Respawn kills and then respawns the
 * local fungi.
 */
using UnityEngine;
using System.Collections;

namespace UI
{
	public class SimpleTestMenu : SimpleMenu
	{


		public override void OnDrawGUI() {
			if (GUILayout.Button ("Restart")) {
				StaticActions.LoadTestGame ();
			}
			if (GUILayout.Button ("Respawn")) {
				StartCoroutine (respawn ());
			}
		}

		private IEnumerator respawn() {
			StaticActions.KillLocalFungi ();
			StaticActions.SpawnLocalFungi ();
			yield return new WaitForSeconds (5f);
		}
	}
}
