// Stand-in for the mobile ad service's banner at the bottom of the menus; no banner is shown, so it takes no height.
using Flow;

namespace Mobile.Ads
{
  public class BottomAdManager
  {
    public static BottomAdManager Instance { get; } = new BottomAdManager();

    /// <summary>Banner height in screen pixels.</summary>
    public float Height => 0f;

    public void OnMenuWithAdOpens(IMenu menu) { }
    public void OnMenuWithoutAdOpens(IMenu menu) { }
    public void OnNoMenu() { }
    public void OnSessionStarts() { }
    public void OnSessionEnds() { }
    public void OnRespawn() { }
    public void OnIngameMenuOpen() { }
    public void OnIngameMenuClose() { }
    public void OnMobileKeyboardOpen() { }
    public void OnMobileKeyboardClose() { }
  }
}
