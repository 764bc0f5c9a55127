/*
 * Fills one hall-of-fame row: either a player entry shown as name, dash and formatted score in the
 * core colour, or a free message in light gray.
 */
using UnityEngine;
using UnityEngine.UI;
using Util;

namespace Mobile
{
    public class MobileHOFNameAndScore : MonoBehaviour
    {
        public Text Text;

        public void Set(string name, int score)
        {
            Text.color = Theme.CoreColor;
            Text.text = name + " - " + Util.Formatting.FormatScore(score);
        }

        public void Set(string message)
        {
            Text.color = Theme.LightGrayColor;
            Text.text = message;
        }
    }
}
