/*
 * Shows a chat button that is hidden while the console is visible and fades back in when the
 * console is hidden; tapping it opens a chat input and sends any non-empty text through the mobile
 * client. The static methods all act on one instance stored in Awake, so they need that Awake to
 * have run first. The button can show only when GameOptions.MobileChat is on, and when it becomes
 * active it takes its alpha from the console's current visibility.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Mobile
{
public class MobileChatButton : MonoBehaviour,IPointerDownHandler
{
    public MobileConsole Console;
    public Image Image;
    static MobileChatButton _instance;
    Coroutine fadeRoutine;
    void Awake()
    {
        _instance = this;
        SetActive(GameOptions.MobileChat);
    }

    public static void OnConsoleIsVisible( bool vis )
    {

        if( vis == true )
        {
            // Stopping a running fade first keeps it from raising the alpha again after the button
            // has been hidden.
            if( _instance.fadeRoutine != null )
            {
                _instance.StopCoroutine( _instance.fadeRoutine );
                _instance.fadeRoutine = null;
            }
            _instance.Image.color = new Color(1f, 1f, 1f, 0f );
        }
        else
        {
            // A coroutine can only be started on an active GameObject, so no fade is started while
            // the button is inactive.
            if( _instance.gameObject.activeInHierarchy == true )
            {
                if( _instance.fadeRoutine != null )
                {
                    _instance.StopCoroutine( _instance.fadeRoutine );
                }
                _instance.fadeRoutine = _instance.StartCoroutine( _instance.FadeMe( 1.0f, 0.5f ) );
            }
        }
    }
    public static void SetActive(bool active)
    {
        // The button shows only when both the game option and the caller ask for it, so passing
        // true cannot override a disabled option.
        bool _active = GameOptions.MobileChat && active;
        Util.GO.SetActive(_instance.gameObject, _active );
        if(_active)
        {
            OnConsoleIsVisible( _instance.Console.IsVisible );
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        MobileChatInput.Chat( text => { if( string.IsNullOrEmpty(text) == false ) { MobileClient.Instance.Chat(text); } } );
    }

    /// <summary>
    /// Lerps from the current color to white with the target alpha, so a fade that starts halfway
    /// continues from there; the last step can overshoot t/d past 1, so the end color is set
    /// exactly afterward and the handle is cleared.
    /// </summary>
    IEnumerator FadeMe( float target, float d = 0.5f )
    {
        float t = 0f;
        Color start = Image.color;
        Color end = new Color( 1f,1f,1f, target );
        while( t < d )
        {
            t += Time.deltaTime;
            Image.color = Color.Lerp( start, end, t/d );
            yield return null;
        }
        Image.color = end;
        fadeRoutine = null;
    }
}
}
