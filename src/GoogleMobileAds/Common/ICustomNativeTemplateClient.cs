namespace GoogleMobileAds.Common
{
    using System.Collections.Generic;

    /// <summary>
    /// Platform bridge to one custom native template ad. Names from GetAvailableAssetNames serve as
    /// keys for GetText, GetImageByteArray and PerformClick. Images come back as raw bytes, so
    /// callers must turn them into a texture themselves.
    /// </summary>
    public interface ICustomNativeTemplateClient
    {
        /// Retrieves the ID of the template used by the ad.
        /// @return The ID of the template, as a C# string.
        string GetTemplateId();

        /// Retrieves the image resource with the specified key.
        /// @param key The key for the image, as a C# string.
        /// @return The bytes of the image, as a byte array.
        byte[] GetImageByteArray(string key);

        /** Retrieves the names of the available formats in this ad. These can be
        passed to getImage(), getText(), and performClick(). */
        List<string> GetAvailableAssetNames();

        /// Retrieves the text format value for the specified key.
        /// @param key The key for the string, as a C# string.
        /// @return The string value for the key.
        string GetText(string key);

        /// Performs a click action on the native ad.
        /// @param assetName The name of the asset that has a click action, as a
        ///   C# string.
        void PerformClick(string assetName);

        /// Records the native Custom Template Ad impression.
        void RecordImpression();
    }
}
