/*
 * Lists native ad types, with CustomTemplate as the only member.
 */
namespace GoogleMobileAds.Api
{
    using UnityEngine;

    public enum NativeAdType
    {
        CustomTemplate
    }
}
