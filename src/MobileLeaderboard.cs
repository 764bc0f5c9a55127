/*
 * Keeps a small on-screen ranking of non-AFK players by energy, rebuilt twice a second from the
 * session's fungi. A scene instance registers itself as the singleton in Awake, and Create hands
 * it a session and the local player. Init then rebuilds the child rows as five entries, a spacer,
 * an extra entry and a second spacer; the extra entry shows the local player with the real rank
 * whenever that rank is below the top five. The session's destruction event clears the rows and
 * deactivates the board. BestRank tracks the best rank the local player has reached.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class MobileLeaderboard : MonoBehaviour {
  const int MaxSize = 5;
  public GameObject EntryPrefab;
  public GameObject SpacerPrefab;

  List<MobileLeaderboardEntry> entries = new List<MobileLeaderboardEntry>(10);
  MobileLeaderboardSpacer spacer1;
  MobileLeaderboardSpacer spacer2;
  MobileLeaderboardEntry extraPlayerEntry;
  List<Entry> currentList = new List<Entry>();
  Session session;
  FungiLocalInputController localPlayer;

  public int BestRank { get; private set; }
  int localPlayerRank = 100;

  static MobileLeaderboard _instance;

  void Awake() {
    _instance = this;
    Util.GO.Deactivate(this.gameObject);
  }

  /// <summary>
  /// Relies on Awake having already run on the scene instance, since it only forwards to _instance.
  /// </summary>
  public static MobileLeaderboard Create(Canvas parentCanvas, Session session, FungiLocalInputController localPlayer, int bestRank = -1) {
    _instance.Init(session, localPlayer, bestRank);
    return _instance;
  }

  private void Init(Session session, FungiLocalInputController localPlayer, int bestRank = -1) {
    // Leaves the session of an earlier Init, so a session holds one handler at most.
    if (this.session != null)
      this.session.WillDestroy -= onSessionWillDestroy;
    this.session = session;
    this.localPlayer = localPlayer;
    sessionIsDestroyed = false;
    session.WillDestroy += onSessionWillDestroy;
    // Clear destroys the old rows at the end of the frame but empties the entries list now, so the
    // new rows created below start at index 0.
    Clear();
    // A positive bestRank is kept; otherwise the start is the worst possible rank, the controller
    // count, e.g. 6 controllers give 6.
    BestRank = bestRank > 0 ? bestRank : session.Controllers.Count;
    for (int i = 0; i < MaxSize; i++) {
      GameObject go = Instantiate(EntryPrefab, transform);
      entries.Add(go.GetComponent<MobileLeaderboardEntry>());
    }
    // Sibling order matters for layout: top five entries, a spacer, the extra entry, then the
    // second spacer.
    GameObject sp1go = Instantiate(SpacerPrefab, gameObject.transform);
    spacer1 = sp1go.GetComponent<MobileLeaderboardSpacer>();
    GameObject extrago = Instantiate(EntryPrefab, transform);
    extraPlayerEntry = extrago.GetComponent<MobileLeaderboardEntry>();
    GameObject sp2go = Instantiate(SpacerPrefab, gameObject.transform);
    spacer2 = sp2go.GetComponent<MobileLeaderboardSpacer>();
    Util.GO.Activate(this.gameObject);
  }

  bool isDestroyed = false;
  bool sessionIsDestroyed = false;

  private void OnDestroy() {
    // Clear and deactivation are skipped after destruction; the session's event is left here,
    // so it no longer reaches this object.
    isDestroyed = true;
    if (session != null)
      session.WillDestroy -= onSessionWillDestroy;
  }

  void onSessionWillDestroy(Session session) {
    sessionIsDestroyed = true;
    this.session = null;
    localPlayer = null;
    Clear();
    if (!isDestroyed) {
      Util.GO.Deactivate(this.gameObject);
    }
  }

  void Clear() {
    // Skipped once this object is destroyed, since its children go with it.
    if (isDestroyed) {
      return;
    }
    for (int i = transform.childCount - 1; i >= 0; i--) {
      Destroy(transform.GetChild(i).gameObject);
    }
    entries.Clear();
  }

  float lastUpdateTime = 0;
  Entry localPlayerEntry;

  public partial class Entry : IComparable {
    public string PlayerName;
    public int Energy;
    public Color Color;
    public readonly bool IsLocalPlayer;
    public readonly int FungiID;

    public Entry(string playerName, int energy, Color color, int fungiID, bool isLocalPlayer) {
      this.PlayerName = playerName;
      this.Energy = energy;
      this.Color = color;
      this.FungiID = fungiID;
      this.IsLocalPlayer = isLocalPlayer;
    }

    /// <summary>
    /// Orders by energy from high to low, so Sort puts the leader first. Equal energy compares as
    /// 0, and List.Sort does not keep the order of ties.
    /// </summary>
    public int CompareTo(object obj) {
      Entry other = obj as Entry;
      if (other.Energy > Energy) {
        return +1;
      } else if (other.Energy < Energy) {
        return -1;
      } else {
        return 0;
      }
    }
  }

  /// <summary> Builds the list entries. </summary>
  private Entry Build() {
    currentList.Clear();
    // With -1, no entry is marked as local when there is no local fungi.
    int localFungiId = -1;
    if (localPlayer != null && localPlayer.Fungi != null) {
      localFungiId = localPlayer.Fungi.Key;
    }
    // The local variable shadows the field; its value is returned so Update can assign the field.
    Entry localPlayerEntry = null;
    foreach (Fungi fungi in session.UnitManager.AllFungi.Values) {
      if (fungi.AFK) {
        continue;
      }
      Entry entry = new Entry(fungi.PlayerName,
          fungi.GetCalculatedEnergy(),
          fungi.Color,
          fungi.Key,
          fungi.Key == localFungiId);
          currentList.Add(entry);

      if (entry.IsLocalPlayer) {
        localPlayerEntry = entry;
      }
    }
    currentList.Sort();
    return localPlayerEntry;
  }

  public void ResetBestRank() {
    // Without a session the rank resets to 99, so any real rank will lower it.
    if (session != null) {
      BestRank = session.Controllers.Count;
    } else {
      BestRank = 99;
    }
  }

  private void Update() {
    if (sessionIsDestroyed) {
      return;
    }
    // Hide the leaderboard while the magnifier is shown
    if (Magnifier.IsVisible || localPlayer.IsSpawningAndFarEnough) {
      // Scaling to zero hides the board while keeping it active, so Update keeps running.
      transform.localScale = Vector3.zero;
    } else {
      transform.localScale = Vector3.one;
    }
    // Real time is used so rebuilds keep their 0.5 s pace even when the time scale changes.
    float sinceLast = Time.realtimeSinceStartup - lastUpdateTime;
    if (sinceLast > 0.5f) {
      Util.GO.Activate(spacer1.gameObject);
      lastUpdateTime = Time.realtimeSinceStartup;
      localPlayerEntry = Build();
      if (localPlayerEntry != null) {
        // Ranks are 1-based, so index 6 gives rank 7. Example: with eight players and the local
        // one seventh, the top five show, followed by spacer2 and the extra entry with rank 7.
        localPlayerRank = currentList.IndexOf(localPlayerEntry) + 1;
        BestRank = Mathf.Min(BestRank, localPlayerRank);
      }
      for (int i = 0; i < Mathf.Min(currentList.Count, MaxSize); i++) {
        entries[i].Set(currentList[i], i+1);
      }
      // Rows left unused when fewer than five players remain are hidden.
      if (currentList.Count < MaxSize) {
        for (int i = currentList.Count; i < MaxSize; i++) {
          Util.GO.Deactivate(entries[i].gameObject);
        }
      }
      if (localPlayerRank > MaxSize && localPlayerEntry != null) {
        Util.GO.Activate(spacer2.gameObject);
        extraPlayerEntry.Set(localPlayerEntry, localPlayerRank);
      } else {
        Util.GO.Deactivate(extraPlayerEntry.gameObject);
        Util.GO.Deactivate(spacer2.gameObject);
      }
    }
  }

  public void Hide() {
    Util.GO.Deactivate(this.gameObject);
  }

  public void Show() {
    Util.GO.Activate(this.gameObject);
  }
}
