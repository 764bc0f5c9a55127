// Stand-in for the mobile ad service's full-screen ad; the ad shows and closes at once.
using System;

namespace Mobile.Ads
{
  public class InsterstitialAdManager
  {
    public static InsterstitialAdManager Instance { get; } = new InsterstitialAdManager();

    public void Open(Action onDone) { onDone?.Invoke(); }
  }
}
