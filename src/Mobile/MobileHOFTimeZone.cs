/*
 * Labels a hall-of-fame section with a light gray uppercase heading for the weekly or all-time
 * list, chosen by the enum.
 */
using TMPro;
using UnityEngine;

namespace Mobile
{
    public class MobileHOFTimeZone : MonoBehaviour
    {
        public TMP_Text Text;

        public enum MobileHOFTimeZones
        {
            Weekly,
            AllTime
        }

        public void Set(MobileHOFTimeZones zone)
        {
            Text.color = Theme.LightGrayColor;

            // Any other value leaves the heading text as it was.
            switch (zone)
            {
                case MobileHOFTimeZones.Weekly:
                    Text.text = "WEEKLY HIGHSCORES";
                    break;
                case MobileHOFTimeZones.AllTime:
                    Text.text = "ALLTIME HIGHSCORES";
                    break;
            }
        }
    }
}
