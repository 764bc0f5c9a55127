using UnityEngine;

namespace UI
{
	public partial class SimpleLeaderboard
	{
		/// <summary>
		/// Lists the top entries at the top right, then the local player's rank when it is below them.
		/// </summary>
		private void OnGUI () {
			GUILayout.BeginArea (new Rect (Screen.width - 260f, 10f, 250f, Screen.height - 20f));
			for (int i = 0; i < Mathf.Min (currentList.Count, TopN); ++i) {
				GUILayout.Label ((i + 1) + ". " + currentList [i].NameAndScoreRichText);
			}
			if (localPlayerEntry != null && localPlayerRank > TopN) {
				GUILayout.Label ("<b>You: #" + localPlayerRank + "</b>");
			}
			GUILayout.EndArea ();
		}
	}
}
