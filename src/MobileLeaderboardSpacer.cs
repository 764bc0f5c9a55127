/*
 * Spacer rows start hidden; the leaderboard activates them when needed.
 */
using UnityEngine;

public class MobileLeaderboardSpacer : MonoBehaviour {

  void Awake() {
    Util.GO.Deactivate(this.gameObject);
  }
}
