/*
 * Shows a text button of the kind used in a selectable group: its text is core-colored when on and
 * off-gray otherwise. A click turns this button on and raises OnSelected with its Index. Nothing
 * here turns other buttons off. Caption reads and writes the label text directly.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Mobile
{
[System.Serializable]
public class SelectableButtonChangeEvent : UnityEvent<int>
{
}

public class SelectableButton : MonoBehaviour,IThemeElement
{
    public TMP_Text Text;
    public int Index { get; set; }
    /// <summary>
    /// The serializable event subclass makes OnSelected assignable in the inspector.
    /// </summary>
    [SerializeField]
    public SelectableButtonChangeEvent OnSelected;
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
        Text.color = _isOn ? Theme.CoreColor : Theme.OffGrayColor;
    }
    public void OnClick()
    {
        // Only this button is set on; setting IsOn directly recolors it without raising
        // OnSelected.
        IsOn = true;
        OnSelected?.Invoke(Index);
    }
    public void OnColorUpdate()
    {
        SetColors();
    }
    public string Caption
    {
        get
        {
            return Text.text;
        }
        set
        {
            Text.text = value;
        }
    }
}
}
