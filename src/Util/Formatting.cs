using System.Globalization;

namespace Util
{
    /// <summary>
    /// Text shown for scores and times
    /// </summary>
    public static class Formatting
    {
        /// <summary>
        /// Score with thousands separators, e.g. 1234567 gives "1,234,567".
        /// </summary>
        public static string FormatScore(int score)
        {
            return score.ToString("N0", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Seconds alive as m:ss, or h:mm:ss from an hour on; e.g. 65 gives "1:05".
        /// </summary>
        public static string FormatTimeAlive(int seconds)
        {
            int h = seconds / 3600, m = seconds / 60 % 60, s = seconds % 60;
            return h > 0 ? string.Format("{0}:{1:00}:{2:00}", h, m, s) : string.Format("{0}:{1:00}", m, s);
        }
    }
}
