/*
 * Shows an overlay that fades a canvas group in, with "Out of moves!" or no text, and colors the
 * text with the theme's core color again on every theme change. Open activates the object, resets
 * the alpha to zero and restarts the fade. Hide deactivates it, unless the component has already
 * been destroyed.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mobile
{
public class MobileKill : MonoBehaviour,IThemeElement
{
    public CanvasGroup MyCG;
    public TMP_Text KillText;

    Coroutine fadeRoutine;
    public void OnColorUpdate()
    {
        SetColor();
    }
    void Start()
    {
        SetColor();
        Theme.RegisterThemeElement(this);
        // The overlay starts fully transparent, so it only appears once Open fades it in.
        MyCG.alpha = 0f;
    }
    void SetColor()
    {
        KillText.color = Theme.CoreColor;
    }
    public void Open(bool outOfMoves)
    {
        Debug.Log("OPEN: " + this.gameObject.activeSelf.ToString() + " " + this.gameObject.activeInHierarchy.ToString() );
        Util.GO.Activate(gameObject);
        if(outOfMoves)
        {
            KillText.text = "Out of moves!";
        }
        else
        {
            KillText.text = string.Empty;
        }
        // Alpha is reset to zero so each Open fades in from transparent, and any earlier fade is
        // stopped so two coroutines never write the alpha at once.
        MyCG.alpha = 0f;
        Util.GO.Activate(gameObject);
        if(fadeRoutine!=null)
        {
            StopCoroutine(fadeRoutine);
        }
        fadeRoutine = StartCoroutine(FadeMe(1f));
    }
    bool isDestroyed;
    void OnDestroy()
    {
        isDestroyed = true;    
        Theme.UnRegisterThemeElement(this);
    }
    public void Hide()
    {
        // Hide returns early once OnDestroy has run, so a call that arrives late does nothing.
        if(isDestroyed)
        {
            return;
        }

        if(gameObject == null)
        {
            return;
        }

        Util.GO.Deactivate(gameObject);
    }

    /// <summary>
    /// SmoothStep eases the alpha in and out over d seconds (0.33 by default); the exact target is
    /// set after the loop, and then onFinish runs.
    /// </summary>
    IEnumerator FadeMe( float target, System.Action onFinish = null, float d = 0.33f )
    {
        float t = 0f;
        float start = MyCG.alpha;
        while( t < d )
        {
            t += Time.deltaTime;
            MyCG.alpha = Mathf.SmoothStep( start, target, t/d );
            yield return null;
        }
        MyCG.alpha = target;
        fadeRoutine = null;
        onFinish?.Invoke();
    }
}
}
