/*
 * Colors a powerup entry, with gray name and description and a core-colored icon. It registers
 * with the theme in Start, colors itself again on each theme change and unregisters when
 * destroyed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mobile
{
public class PowerupHowToItem : MonoBehaviour,IThemeElement
{
    public TMP_Text PowerupName;
    public TMP_Text PowerupDescription;
    public Image PowerupImage;
    void Start()
    {
        SetLayout();
        Theme.RegisterThemeElement(this);
    }
    private void OnDestroy()
    {
        Theme.UnRegisterThemeElement(this);
    }
    void SetLayout()
    {
        PowerupName.color = Theme.LightGrayColor;
        PowerupDescription.color = Theme.LightGrayColor;
        PowerupImage.color = Theme.CoreColor;
    }
    public void OnColorUpdate()
    {
        SetLayout();
    }
}
}
