/*
 * Shows a two-label on/off switch in which the selected label takes the theme's core color and the
 * other takes off-gray, with colors applied again on theme changes. The click handlers set the
 * state and raise OnStateChange with the new value. Setting IsOn directly recolors the labels but
 * raises no event.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Mobile
{
/// <summary>
/// A concrete serializable subclass lets the bool event be shown and wired in the Unity inspector.
/// </summary>
[System.Serializable]
public class OnOffToggleChangeEvent : UnityEvent<bool>
{
}

public class OnOffToggle : MonoBehaviour,IThemeElement
{
    [SerializeField]
    public OnOffToggleChangeEvent OnStateChange;
    public TMP_Text OnText;
    public TMP_Text OffText;
    bool _isOn = false;
    public bool IsOn
    {
        get
        {
            return _isOn;
        }
        set
        {
            _isOn = value;
            SetColors();
        }
    }
    void Start()
    {
        SetColors();
        Theme.RegisterThemeElement(this);
    }
    private void OnDestroy()
    {
        Theme.UnRegisterThemeElement(this);
    }
    void SetColors()
    {
        if(_isOn)
        {
            OnText.color = Theme.CoreColor;
            OffText.color = Theme.OffGrayColor;
        }
        else
        {
            OnText.color = Theme.OffGrayColor;
            OffText.color = Theme.CoreColor;
        }
    }
    public void OnOnClick()
    {
        IsOn = true;
        // The event fires on every click, even when the state was already on.
        OnStateChange?.Invoke(true);
    }
    public void OnOffClick()
    {
        IsOn = false;
        OnStateChange?.Invoke(false);
    }
    public void OnColorUpdate()
    {
        SetColors();
    }
}
}
