/*
 * Keeps one leaderboard for a session and rebuilds it every half second of real time. Build makes
 * an Entry for each fungi, flags the local player's entry and sorts by energy, highest first.
 * Update then fixes the rich text of the top TopN entries and records the local player's 1-based
 * rank. The leaderboard is destroyed together with its session.
 */
using UnityEngine;
using System.Collections.Generic;
using Util;
using System.Diagnostics;

namespace UI
{
	public partial class SimpleLeaderboard : MonoBehaviour
	{
		public int TopN = 10;

		private static SimpleLeaderboard _instance;

		private Session session;
		private FungiController localPlayer;

		private float lastUpdateTime;

		private Entry localPlayerEntry = null;

		private int localPlayerRank;

		private bool sessionIsDestroyed;

		public static void Create(Session session, FungiController localPlayer) {
			if (_instance != null) {
				// A second Create only logs an error and keeps the existing leaderboard.
				UnityEngine.Debug.LogError ("Only one instance of a simple leaderboard can exist!");
				return;
			}
			GameObject go = new GameObject ("SimpleLeaderboard");
			SimpleLeaderboard lb = go.AddComponent<SimpleLeaderboard> ();
			lb.Init (session, localPlayer);
		}

		public void Init (Session session, FungiController localPlayer) {
			this.session = session;
			this.localPlayer = localPlayer;
			session.WillDestroy += onSessionWillDestroy;
		}

		private void onSessionWillDestroy (Session session) {
			sessionIsDestroyed = true;
			Destroy (gameObject);
		}

		private void Awake () {
			_instance = this;
		}

		private void OnDestroy () {
			// A handler is only removed while the session is still alive; after WillDestroy it is
			// skipped.
			if (!sessionIsDestroyed) {
				session.WillDestroy -= onSessionWillDestroy;
			}
			_instance = null;
		}

		private List<Entry> currentList = new List<Entry>();

		private Entry Build () {
			// Build new list for current session
			this.currentList.Clear ();
			// -1 stands for no local fungi; no entry is flagged unless a fungi's key equals it.
			int localFungiID = -1;
			if (localPlayer != null && localPlayer.Fungi != null) {
				localFungiID = localPlayer.Fungi.Key;
			}
			Entry myEntry = null;

			foreach (var itr in this.session.UnitManager.AllFungi) {
				var fungi = itr.Value;
				var entry = new Entry (fungi.PlayerName, fungi.GetCalculatedEnergy (), fungi.Color, fungi.Key, fungi.Key == localFungiID);
				this.currentList.Add (entry);
				if (entry.IsLocalPlayer) {
					myEntry = entry;
				}
			}

			// Sorts through Entry.CompareTo. List.Sort is not stable, so entries with equal energy
			// may change order between rebuilds.
			this.currentList.Sort ();
			return myEntry;
		}

		private void Update () {
			// Real time ignores the time scale, so the refresh rate stays at 0.5 seconds even when
			// the game is slowed or paused.
			if (Time.realtimeSinceStartup - lastUpdateTime > .5f) {
				if (session == null) {
					return;
				}
				var watch = new Stopwatch ();
				watch.Start ();
				lastUpdateTime = Time.realtimeSinceStartup;
				localPlayerEntry = Build ();
				// Only the first TopN entries, or fewer if the list is shorter, get their text;
				// the rest keep a null NameAndScoreRichText.
				for (int i = 0; i < Mathf.Min(currentList.Count, TopN); ++i) {
					// The data used for the leaderboard needs to be
					// locked in at this point, use this method always!
					currentList [i].MakeFinal ();
				}
				if (localPlayerEntry != null) {
					// Index 2 in the sorted list gives rank 3.
					localPlayerRank = currentList.IndexOf (localPlayerEntry) + 1;
				}
			}
		}

		private partial class Entry : System.IComparable
		{
			public string NameAndScoreRichText {
				get;
				private set;
			}

			private string PlayerName;
			private int Energy;
			public Color Color;
			public readonly bool IsLocalPlayer;
			public readonly int FungiID;

			public Entry (string playerName, int energy, Color color, int fungiID, bool isLocalPlayer) {
				PlayerName = playerName;
				Energy = energy;
				Color = color;
				FungiID = fungiID;
				IsLocalPlayer = isLocalPlayer;
			}

			public void MakeFinal () {
				if (IsLocalPlayer) {
					// The local player's entry is wrapped in bold, e.g. the coloured name followed
					// by "<color=black>(120)</color>", all inside "<b>...</b>".
					NameAndScoreRichText = "<b>" + ColorHelper.EncloseRichTextColor(PlayerName, Color) + " " + "<color=black>(" + Energy + ")</color></b>";
				} else {
					NameAndScoreRichText = ColorHelper.EncloseRichTextColor (PlayerName, Color) + " <color=black>(" + Energy + ")</color>";
				}
			}

			public int CompareTo(System.Object obj) {
				var otherEntry = obj as Entry;
				// Returns 1 when the other entry has more energy, so higher energies sort first:
				// an entry with 80 compared with one with 120 returns 1.
				if (otherEntry.Energy > Energy) {
					return 1;
				} else if (otherEntry.Energy < Energy) {
					return -1;
				}
				return 0;
			}
		}
	}
}
