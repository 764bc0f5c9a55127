using TMPro;
using UnityEngine;

/// <summary>
/// One row of the mobile leaderboard: rank, name and energy in the player's colour.
/// </summary>
public class MobileLeaderboardEntry : MonoBehaviour {
  public TMP_Text RankText;
  public TMP_Text NameText;
  public TMP_Text EnergyText;

  public void Set(MobileLeaderboard.Entry entry, int rank) {
    Util.GO.Activate(this.gameObject);
    RankText.text = rank + ".";
    NameText.text = entry.PlayerName;
    EnergyText.text = Util.Formatting.FormatScore(entry.Energy);
    RankText.color = NameText.color = EnergyText.color = entry.Color;
  }
}
