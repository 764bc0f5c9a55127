/*
 * Builds the leaderboard sent to the page. It scores every non-AFK fungi, sorts them from highest
 * to lowest, keeps the top ten, and separately reports the local player's rank and entry. A local
 * player who is AFK or absent gets rank -1 and no entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Util;

[Serializable]
public partial class JSLeaderboard
{
  public int Count;
  /// <summary>
  /// Fixed at ten slots; Count tells how many are filled, and slots at Count and beyond stay null.
  /// </summary>
  public JSLeaderboard.JSLeaderboardEntry[] Entries = new JSLeaderboard.JSLeaderboardEntry[10];
  public int YouRank;
  public JSLeaderboard.JSLeaderboardEntry YouEntry;

  public static JSLeaderboard Create(Session session, int localFungiKey)
  {
    List<JSLeaderboard.JSLeaderboardEntry> entryList = new List<JSLeaderboard.JSLeaderboardEntry>();
    JSLeaderboard.JSLeaderboardEntry youEntry = null;
    foreach (Fungi fungi in session.UnitManager.AllFungi.Values)
    {
      if (!fungi.AFK)
      {
        JSLeaderboard.JSLeaderboardEntry jsLeaderboardEntry = new JSLeaderboard.JSLeaderboardEntry()
        {
          Name = fungi.PlayerName,
          Key = "LB" + fungi.Key.ToString(),
          _color = fungi.Color,
          Score = fungi.GetCalculatedEnergy()
        };
        entryList.Add(jsLeaderboardEntry);
        if (fungi.Key == localFungiKey)
          youEntry = jsLeaderboardEntry;
      }
    }
    // Sort uses CompareTo below, putting the highest score first. List.Sort is not stable, so ties
    // may come out in any order.
    entryList.Sort();
    JSLeaderboard jsLeaderboard = new JSLeaderboard()
    {
      Count = Mathf.Min(10, entryList.Count)
    };
    // The hex colour is filled only for the displayed entries; the local entry is converted
    // separately below, because it may rank outside the top ten.
    for (int index = 0; index < jsLeaderboard.Count; ++index)
    {
      jsLeaderboard.Entries[index] = entryList[index];
      jsLeaderboard.Entries[index].Color = ColorHelper.ColorToHex(jsLeaderboard.Entries[index]._color);
    }
    if (youEntry != null)
    {
      // A zero-based position becomes a one-based rank: the first entry after sorting gets YouRank
      // 1, the eleventh gets 11.
      jsLeaderboard.YouRank = entryList.IndexOf(youEntry) + 1;
      jsLeaderboard.YouEntry = youEntry;
      jsLeaderboard.YouEntry.Color = ColorHelper.ColorToHex(jsLeaderboard.YouEntry._color);
    }
    else
      jsLeaderboard.YouRank = -1;
    return jsLeaderboard;
  }

  [Serializable]
  public partial class JSLeaderboardEntry : IComparable
  {
    public string Name;
    public string Color;
    public int Score;
    public string Key;
    /// <summary>
    /// Kept out of the JSON; the page gets the hex string in Color instead.
    /// </summary>
    [NonSerialized] public Color _color;

    /// <summary>
    /// Reversed order: if this has 50 and the other has 80, the result is 1, so this sorts after
    /// the other. Equal scores give 0.
    /// </summary>
    public int CompareTo(object obj)
    {
      JSLeaderboard.JSLeaderboardEntry jsLeaderboardEntry = obj as JSLeaderboard.JSLeaderboardEntry;
      if (jsLeaderboardEntry.Score > this.Score)
        return 1;
      return jsLeaderboardEntry.Score < this.Score ? -1 : 0;
    }
  }
}
