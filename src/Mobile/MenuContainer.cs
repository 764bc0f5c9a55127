/*
 * Hosts the persistent frame that menu scenes appear in: a top bar with location text and back or
 * hamburger buttons, a bottom ad area, and content. Menus register through the static BindMenu,
 * which applies their flags to the frame, tells BottomAdManager whether an ad is wanted, starts a
 * back-swipe watcher, and fades the frame in when the previous menu had no top bar. Static
 * properties expose the space between the bars. InSession and InGameOver decide whether the frame
 * is visible at all.
 */
using Flow;
using Mobile.Ads;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Util;

namespace Mobile
{
  public class MenuContainer : MonoBehaviour
  {
    public const float LineSpacerExtraHeight = 2f;

    public GameObject ContainerGO;
    public GameObject TopGO;
    public GameObject BottomGO;
    public GameObject ContentGO;
    public CanvasScaler CanvasScaler;
    public CanvasGroup CanvasGroup;
    public GameObject HamburgerGO;
    public GameObject BackGO;
    public TMP_Text LocationText;

    private RectTransform TopRT;
    private RectTransform BottomRT;
    private RectTransform ContentRT;
    private RectTransform TotalRT;

    private IMenu currentMenu;

    private bool inGame;
    private bool inGameOver;
    private bool inLoadingDuringSession;
    private static MenuContainer _instance;

    private bool prevMenuHadTop;

    private Coroutine backSwipeRoutine;

    public static void LoadOnce()
    {
      SceneManager.LoadScene("MobileMenuContainer", LoadSceneMode.Additive);
    }
    void Awake()
    {
      // Only the first container registers; any later copy destroys itself. The bars stay hidden
      // until a menu is bound.
      if (_instance != null)
      {
        Destroy(this.gameObject);
        Debug.LogError("Multiple MenuContainers present!");
        return;
      }

      TopRT = TopGO.GetComponent<RectTransform>();
      BottomRT = BottomGO.GetComponent<RectTransform>();
      ContentRT = ContentGO.GetComponent<RectTransform>();
      TotalRT = gameObject.GetComponent<RectTransform>();

      GO.SetActive(TopGO, false);
      GO.SetActive(BottomGO, false);
      GO.SetActive(BackGO, false);
      GO.SetActive(HamburgerGO, false);
      LocationText.text = string.Empty;

      _instance = this;
    }

    public void OnHamburgerClick()
    {
      if (currentMenu != null) { currentMenu.OnHamburgerButtonClick(); }
    }

    public void OnBackClick()
    {
      if (currentMenu != null) { currentMenu.OnBackButtonClick(); }
    }

    public static void BindMenu(IMenu menu)
    {
      _instance.currentMenu = menu;
      _instance.LocationText.text = menu.LocationText;
      _instance.LocationText.color = Theme.CoreColor;

      GO.SetActive(_instance.TopGO, menu.HasTop);
      GO.SetActive(_instance.BottomGO, menu.HasBottomAd);

      // An ad is requested only when the menu asks for one and menu ads are on; every other case
      // reports a menu without an ad.
      if (menu.HasBottomAd && AdManager.MenuAds) // Wants an ad and ads are enabled
      {
        BottomAdManager.Instance.OnMenuWithAdOpens(menu);
      }
      else
      {
        BottomAdManager.Instance.OnMenuWithoutAdOpens(menu);
      }

      // The dimension-change notice waits until the end of the frame, so it runs after this
      // frame's changes to the bars.
      _instance.StartCoroutine(_instance.CallEndOfFrame(() => { SceneLoader.OnContainerDimensionsChange(); }));


      GO.SetActive(_instance.BackGO, menu.HasBackButton);
      GO.SetActive(_instance.HamburgerGO, menu.HasHamburgerButton);

      // Any watcher left from the previous menu is stopped so that at most one runs, and a new one
      // starts only for menus with a back button.
      if (_instance.backSwipeRoutine != null)
      {
        _instance.StopCoroutine(_instance.backSwipeRoutine);
        _instance.backSwipeRoutine = null;
      }

      if (menu.HasBackButton)
      {
        _instance.backSwipeRoutine = _instance.StartCoroutine(_instance.BackSwiper());
      }


      // prevMenuHadTop starts false, so the first bound menu, and any menu that follows one
      // without a top bar, fades in from alpha 0 over the slide time.
      if (!_instance.prevMenuHadTop)
      {
        if (_instance.fadeRoutine != null) { _instance.StopCoroutine(_instance.fadeRoutine); }
        _instance.CanvasGroup.alpha = 0;
        _instance.fadeRoutine = _instance.StartCoroutine(_instance.Fade(1, SceneLoader.SlideTime));
      }

      _instance.prevMenuHadTop = menu.HasTop;

    }


    private IEnumerator BackSwiper()
    {
      Vector2 start = Vector2.zero;
      Vector2 end = Vector2.zero;
      float startTime = 0;

      while (currentMenu != null && currentMenu.HasBackButton)
      {
        if (Input.touchCount == 1)
        {
          var touch = Input.GetTouch(0);
          if (touch.phase == TouchPhase.Began) { start = touch.position; startTime = Time.time; }
          if (touch.phase == TouchPhase.Ended)
          {
            end = touch.position;
            // Touches that end on the instructions carousel are not treated as back swipes.
            if (!Util.Misc.OnGameObjects(touch.position, (go) => go.name == "InstructionsCarousel"))
            {
              // A back swipe is one touch moving right by more than 40% of the screen width within
              // half a second; on a 1080-pixel-wide screen it must travel over 432 pixels.
              if (end.x - start.x > Screen.width / 2.5f && Time.time - startTime < 0.5f)
              {
                if (currentMenu != null && currentMenu.HasBackButton)
                {
                  OnBackClick();
                }
              }
            }
          }
        }
        yield return null;
      }
      backSwipeRoutine = null;
    }

    private IEnumerator CallEndOfFrame(System.Action callback)
    {
      yield return new WaitForEndOfFrame();
      callback();
    }

    public static void NoMenu()
    {
      Debug.Log("NOMENU");
      _instance.currentMenu = null;
      Util.GO.Deactivate(_instance.TopGO);
      Util.GO.Deactivate(_instance.BottomGO);
      BottomAdManager.Instance.OnNoMenu();
    }

    public static bool InSession
    {
      get => _instance.inGame;
      set
      {
        _instance.inGame = value;
        // The frame shows when not in a session or when game over is showing; for example, during
        // a session without game over it is hidden.
        GO.SetActive(_instance.ContainerGO, InGameOver || !value);
      }
    }

    public static bool InGameOver
    {
      get => _instance.inGameOver;
      set
      {
        _instance.inGameOver = value;
        GO.SetActive(_instance.ContainerGO, !InSession || value);
      }
    }

    private static Rect cachedTotalRect;
    private static bool rectIsCached = false;
    private static Rect CachedTotalRect
    {
      get
      {
        // A non-zero rect refreshes the cache, and while the live rect is zero the last non-zero
        // one is returned. After RecalcCachedRect clears the flag, the live rect is returned until
        // a non-zero size is seen.
        if (_instance.TotalRT.rect.size.magnitude > 0)
        {
          cachedTotalRect = _instance.TotalRT.rect;
          rectIsCached = true;
        }

        if (!rectIsCached) { return _instance.TotalRT.rect; }
        return cachedTotalRect;
      }
    }

    public static void RecalcCachedRect() { rectIsCached = false; }

    public static float TopHeight
    {
      get
      {
        if (!_instance.TopGO.activeInHierarchy) { return 0; }
        return _instance.TopRT.sizeDelta.y;
      }
    }

    public static float BottomHeight
    {
      get
      {
        // Takes the ad height as a fraction of the screen height and applies that fraction to the
        // container height.
        return CachedTotalRect.height * (BottomAdManager.Instance.Height / Screen.height);
      }
    }

    public static float YOffsetMin
    {
      get => BottomHeight;
    }

    public static float YOffsetMax
    {
      get => CachedTotalRect.height - TopHeight;
    }

    public static float XOffsetWidth
    {
      get => CachedTotalRect.width;
    }

    public static float TotalHeight => CachedTotalRect.height;
    private Coroutine fadeRoutine;

    private IEnumerator Fade(float target, float d)
    {
      float t = 0;
      float startAlpha = CanvasGroup.alpha;
      while (t < d)
      {
        t += Time.deltaTime;
        CanvasGroup.alpha = Mathf.Lerp(startAlpha, target, t / d);
        yield return null;
      }
      // With d of zero or less the loop never runs, and this assignment still leaves alpha at the
      // target.
      CanvasGroup.alpha = target;
      fadeRoutine = null;
    }


  }
}
