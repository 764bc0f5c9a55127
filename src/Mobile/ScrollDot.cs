/*
 * Shows a page-indicator dot that is core-colored when on and light gray when off, and reports its
 * Index through OnClick when tapped. The owner sets Index and OnClick. The color is set in Start,
 * in the IsOn setter and again on theme changes.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Mobile
{
public class ScrollDot : MonoBehaviour,IPointerClickHandler,IThemeElement
{
    public Image img;
    public System.Action<int> OnClick;
    public int Index { get; set; }
    void Start()
    {
        img.color = _isOn ? Theme.CoreColor : Theme.LightGrayColor;
        Theme.RegisterThemeElement(this);
    }
    private void OnDestroy()
    {
        Theme.UnRegisterThemeElement(this);
    }
    bool _isOn=false;
    public bool IsOn
    {
        get { return _isOn; }
        set
        {
            _isOn = value;
            // Setting the state recolors the dot at once, even before Start has run.
            img.color = _isOn ? Theme.CoreColor : Theme.LightGrayColor;
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        OnClick?.Invoke(Index);
    }
    public void OnColorUpdate()
    {
        img.color = _isOn ? Theme.CoreColor : Theme.LightGrayColor;
    }
}
}
