namespace GoogleMobileAds.Common
{
    /// <summary>
    /// Platform-specific backend for app-wide ad SDK settings, starting from the app identifier.
    /// </summary>
    public interface IMobileAdsClient
    {
        void Initialize(string appId);

        /// Sets the app's audio volume.
        void SetApplicationVolume(float volume);

        /// Sets the app's muting state.
        void SetApplicationMuted(bool muted);

        /// Sets whether to pause app on application background.
        void SetiOSAppPauseOnBackground(bool pause);
    }
}
