// Stand-in for the mobile ad service's manager (initialisation and when to show a full-screen ad); no ad service runs here.
namespace Mobile.Ads
{
  public class AdManager
  {
    public enum Interruptions { DuringLoading, BackToMain, Respawn }

    public static bool AdsEnabled => GameConstants.MobileAdsEnabled;
    public static bool MenuAds => AdsEnabled;
    public static AdManager Instance { get; } = new AdManager();

    public void InitializeAds() { }

    public bool ShouldDisplayInterstitialAd(Interruptions interruption) => AdsEnabled;
  }
}
