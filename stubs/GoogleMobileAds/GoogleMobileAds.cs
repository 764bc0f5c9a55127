// Stand-in for the Google Mobile Ads types that src/GoogleMobileAds lacks; no ad service runs here.
using System;
namespace GoogleMobileAds.Api { public class AdRequest { } public class AdFailedToLoadEventArgs : EventArgs { } public class CustomNativeEventArgs : EventArgs { } }
