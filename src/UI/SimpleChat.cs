/*
 * Provides one chat and console input line per scene. The first Return press opens a text field
 * across the bottom of the screen and raises SimpleLayout.BottomOffset so the menus move up. The
 * next Return press closes the field and routes the trimmed text. Text starting with "/" goes to
 * the session console, text starting with "s/" goes out as an access command through the client
 * session, and anything else is sent to the player as chat. Both Create methods destroy any
 * earlier instance. The object also destroys itself when the client session raises WillDestroy.
 */
using UnityEngine;
using System;
using Util;
using Network;
using System.Collections.Generic;

namespace UI
{
	public class SimpleChat : MonoBehaviour
	{
		public const int MaxMsgLength = 100;
		public const string ClientConsole = "/";
		public const string ServerConsole = "s/";

		private static SimpleChat _instance;

		private NetworkClientSession clientSession;
		private Session consoleSession;
		private ICanSendChatMessages player;

		private bool isEntering;
		private string message;

		private bool console = false;
		/// <summary>
		/// Stores commands with their prefix. The count stays at most 33, because the oldest entry
		/// is dropped before an add only once there are more than 32.
		/// </summary>
		private List<string> lastIssuedCommands = new List<string> ();

		private int lastIssuedCommandIndex = 0;

		public static void Create(NetworkClientSession session, ICanSendChatMessages player) {
			if (_instance != null) {
				UnityEngine.Debug.LogWarning ("More than one simplechat was present!, destroying old one");
				Destroy (_instance.gameObject);
			}
			GameObject go = new GameObject ("SimpleChat");
			var simpleChat = go.AddComponent<SimpleChat> ();
			simpleChat.Init (session, player);
			_instance = simpleChat;
		}

		/// <summary>
		/// Without a player or client session: only the console answers.
		/// </summary>
		public static void CreateConsoleOnly(Session session) {
			if (_instance != null) {
				UnityEngine.Debug.LogWarning ("More than one simplechat was present!, destroying old one");
				Destroy (_instance.gameObject);
			}
			GameObject go = new GameObject ("SimpleChat");
			_instance = go.AddComponent<SimpleChat> ();
			_instance.consoleSession = session;
			_instance.console = true;
		}

		private void Init (NetworkClientSession session, ICanSendChatMessages player) {
			this.clientSession = session;
			this.consoleSession = session;
			this.console = true;
			this.player = player;
			// This subscription is removed in OnDestroy, so a chat destroyed early leaves no
			// handler on the session.
			session.WillDestroy += onSessionWillDestroy;
		}

		private void onSessionWillDestroy(Session session) {
			Destroy (gameObject);
		}

		private void OnDestroy () {
			if (clientSession != null) {
				clientSession.WillDestroy -= onSessionWillDestroy;
			}
			if (_instance == this) {
				_instance = null;
			}
		}

		private void Update () {
			if (Input.GetKeyDown (KeyCode.Return)) {
				// The return stops the same key press from reopening the input straight after
				// sending.
				if (this.isEntering) { this.stopInput (this.message); return; }
				this.isEntering = true;
				this.startInput ();
			}
		}

		/// <summary>
		/// While entering, draws the input line in the strip that startInput reserves at the
		/// bottom, and keeps the keyboard focus on it.
		/// </summary>
		private void OnGUI () {
			if (!isEntering) {
				return;
			}
			GUI.SetNextControlName ("SimpleChat");
			// Typing is capped at MaxMsgLength characters. The field fills the strip whose height
			// startInput sets as BottomOffset.
			message = GUI.TextField (new Rect (0f, Screen.height - SimpleLayout.BottomOffset, Screen.width, SimpleLayout.BottomOffset), message, MaxMsgLength);
			// Refocusing on every GUI event keeps keystrokes going to the field while it is open.
			GUI.FocusControl ("SimpleChat");
		}

		private void startInput () {
			this.message = "";
			SimpleLayout.BottomOffset = 32;
		}

		private void stopInput (string sendMessageString) {
			SimpleLayout.BottomOffset = 0;
			string trimmedMsg = sendMessageString.Trim ();
			if (trimmedMsg.Length > 0) {
				if (console) {
					// Compares only as many characters as the message has, so a text shorter than
					// the prefix, such as "s", can't make Substring throw.
					if (trimmedMsg.Substring(0, Mathf.Min(trimmedMsg.Length, ClientConsole.Length)) == ClientConsole) {
						// Strips the prefix, so "/help" passes "help".
						this.OnConsoleMessage (false, trimmedMsg.Substring (ClientConsole.Length, trimmedMsg.Length - ClientConsole.Length));
					} else if (trimmedMsg.Substring(0, Mathf.Min(trimmedMsg.Length, ServerConsole.Length)) == ServerConsole) {
						this.OnConsoleMessage (true, trimmedMsg.Substring (ServerConsole.Length, trimmedMsg.Length - ServerConsole.Length));
					} else if (player != null) {
						player.SendChatMessage (trimmedMsg);
					}
				} else {
					if (player != null) {
						player.SendChatMessage (trimmedMsg);
					}
				}
			}
			this.isEntering = false;
		}

		private void OnConsoleMessage (bool server, string msg) {
			if (lastIssuedCommands.Count > 32) {
				lastIssuedCommands.RemoveAt (0);
			}
			// The prefix is put back so that history entries match what was typed.
			string command = (server ? ServerConsole : ClientConsole) + msg;
			// Adds the command unless it repeats the most recent entry exactly.
			if (this.lastIssuedCommands.Count > 0 && this.lastIssuedCommands [this.lastIssuedCommands.Count - 1] != command) {
				this.lastIssuedCommands.Add (command);
			} else if (this.lastIssuedCommands.Count == 0) {
				this.lastIssuedCommands.Add (command);
			}
			this.lastIssuedCommandIndex = this.lastIssuedCommands.Count - 1;

			if (!server) {
				consoleSession.Console.Command (msg, true);
			} else if (clientSession != null) {
				clientSession.SendAccessCommand (msg);
			}
		}
	}
}
