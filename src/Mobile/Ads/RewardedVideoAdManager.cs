// Stand-in for the mobile ad service's rewarded video; the video shows and closes at once, watched to the end.
using System;

namespace Mobile.Ads
{
  public class RewardedVideoAdManager
  {
    public static RewardedVideoAdManager Instance { get; } = new RewardedVideoAdManager();

    public void Open(Action<bool> rewarded) { rewarded?.Invoke(true); }

    /// <summary>Asks for the next video to be loaded ahead of time.</summary>
    public void Tickle() { }
  }
}
