namespace GoogleMobileAds.Api
{
    /// <summary>
    /// BannerView ad position.
    /// </summary>
    public enum AdPosition
    {
        /// <summary>
        /// Top position.
        /// </summary>
        Top = 0,

        /// <summary>
        /// Bottom position.
        /// </summary>
        Bottom = 1,

        /// <summary>
        /// Top left position.
        /// </summary>
        TopLeft = 2,

        /// <summary>
        /// Top right position.
        /// </summary>
        TopRight = 3,

        /// <summary>
        /// Bottom left position.
        /// </summary>
        BottomLeft = 4,

        /// <summary>
        /// Bottom right position.
        /// </summary>
        BottomRight = 5,

        /// <summary>
        /// Center position.
        /// </summary>
        Center = 6
    }
}
