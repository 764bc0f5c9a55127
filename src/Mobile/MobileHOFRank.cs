/*
 * Shows a one-based rank with a leading '#', so 3 becomes "#3".
 */
using TMPro;
using UnityEngine;

namespace Mobile
{
    public class MobileHOFRank : MonoBehaviour
    {
        public TMP_Text Text;

        public void Set(int rank)
        {
            Text.color = Theme.LightGrayColor;
            Text.text = string.Format("#{0}", rank);
        }
    }
}
