/*
 * Shows a congratulation line naming the weekly or alltime hall of fame and the rank reached, in
 * the core theme colour.
 */
using TMPro;
using UnityEngine;

namespace Mobile
{
    public class MobileHOFEntered : MonoBehaviour
    {
        public TMP_Text Text;

        public void Set(bool weekly, int rank)
        {
            string time = weekly ? "weekly" : "alltime";

            Text.color = Theme.CoreColor;
            Text.text = string.Format("Congratulations! You've entered the {0} hall of fame at #{1}", time, rank);
        }
    }
}
