namespace GoogleMobileAds.Api
{
    /// <summary>
    /// State of initialize adapter class.
    /// </summary>
    public enum AdapterState
    {
        /// <summary>
        /// The adapter is not ready to be initialized.
        /// </summary>
        NotReady = 0,

        /// <summary>
        /// The adapter is ready to be initialized.
        /// </summary>
        Ready = 1,
    }

}
