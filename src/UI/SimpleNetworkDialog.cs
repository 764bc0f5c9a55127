/*
 * Shows a window where the player enters a name and chooses how to join. Open builds the
 * GameObject, attaches the options tab as a component and initialises the other tabs. Each GUI
 * pass draws the player tab, then the toolbar, then the selected tab. A tab reports its choice
 * through a lambda into report, which bundles the action, the connect result and the player tab's
 * current result for the callback.
 */
using System;
using UnityEngine;

namespace UI
{
	/// <summary>
	/// The developer build's start window: the player name above the client, server and options
	/// tabs. Each choice is reported to the callback with this window; the server tab of this
	/// build reports none.
	/// </summary>
	public class SimpleNetworkDialog : SimpleWindow
	{
		public class SimpleNetworkDialogResult
		{
			public enum NetworkTypes { None, DirectClient }

			public SimpleNetworkDialog Window;
			public NetworkTypes Action;
			public SimpleClientDirectConnectTab.SimpleClientDirectConnectResult directClientResult;
			public SimplePlayerTab.SimplePlayerTabResult playerResult;
		}

		/// <summary>
		/// The toolbar index picks the tab: 0 is direct connect and 1 is the server. Index 2,
		/// options, has no case, so this window draws nothing for it.
		/// </summary>
		private static readonly string[] tabNames = { "Direct connect", "Server", "Options" };

		private readonly SimplePlayerTab playerTab = new SimplePlayerTab ();
		private readonly SimpleClientDirectConnectTab directConnectTab = new SimpleClientDirectConnectTab ();
		private readonly SimpleServerTab serverTab = new SimpleServerTab ();
		private SimpleGameOptionsTab gameOptionsTab;
		private int tab;
		private Action<SimpleNetworkDialogResult> callback;

		public static SimpleNetworkDialog Open(Action<SimpleNetworkDialogResult> result) {
			GameObject go = new GameObject ("SimpleNetworkDialog");
			SimpleNetworkDialog dialog = go.AddComponent<SimpleNetworkDialog> ();
			dialog.TitleText = "Network";
			dialog.callback = result;
			dialog.gameOptionsTab = go.AddComponent<SimpleGameOptionsTab> ();
			dialog.playerTab.Init ();
			dialog.directConnectTab.Init ();
			dialog.serverTab.Init ();
			return dialog;
		}

		protected override void HandleWindowFunction (int id) {
			playerTab.DoSimplePlayerTab ();
			tab = GUILayout.Toolbar (tab, tabNames);
			switch (tab) {
			case 0:
				directConnectTab.DoDirectConnectTab ((r) => report (SimpleNetworkDialogResult.NetworkTypes.DirectClient, r));
				break;
			case 1:
				// The server tab's own result is dropped; the report carries None and no connect
				// result.
				serverTab.DoServerTab ((r) => report (SimpleNetworkDialogResult.NetworkTypes.None, null));
				break;
			}
		}

		private void report(SimpleNetworkDialogResult.NetworkTypes action, SimpleClientDirectConnectTab.SimpleClientDirectConnectResult directClientResult) {
			// With no callback set, nothing is reported.
			callback?.Invoke (new SimpleNetworkDialogResult {
				Window = this,
				Action = action,
				directClientResult = directClientResult,
				playerResult = playerTab.GetResult (),
			});
		}
	}
}
