/*
 * Runs a small menu scene that offers back, settings, how-to and about choices, and reports the
 * pick to the caller as a MainSubMenuResult. Open loads the scene. Awake stores the scene's
 * instance in a static field, and the load callbacks bind that instance to the menu container and
 * give it the caller's result callback. Every button handler, and Escape through Update, shares
 * one guard: input is ignored during a scene transition or after a choice has been made, so each
 * instance reports at most one result.
 */
using Mobile;
using Mobile.Ads;
using TMPro;
using UnityEngine;

namespace Flow
{
  public class MainSubMenu : MonoBehaviour, IMenu
  {
    private bool navigatedAway;
    private System.Action<MainSubMenuResult> callback;
    private static MainSubMenu _instance;

    public class MainSubMenuResult
    {
      public ResultType Result;

      public enum ResultType { Back, Settings, Howto, About }
    }

    public bool HasTop => true;
    public bool HasBottomAd => AdManager.AdsEnabled;
    public bool HasBackButton => true;
    public bool HasHamburgerButton => false;
    public string LocationText => string.Empty;

    public void OnBackButtonClick()
    {
      // Back can arrive from the container's back button, its swipe watcher or Escape, so this
      // guard keeps repeated presses from reporting twice.
      if (SceneLoader.InTransition || navigatedAway) { return; }

      navigatedAway = true;
      callback?.Invoke(new MainSubMenuResult { Result = MainSubMenuResult.ResultType.Back });
    }

    public void OnHamburgerButtonClick() { }

    private void Update()
    {
      if (SceneLoader.InTransition || navigatedAway) { return; }

      if (Input.GetKeyDown(KeyCode.Escape)) { OnBackButtonClick(); }
    }

    public void OnSettingsButtonClick()
    {
      if (SceneLoader.InTransition || navigatedAway) { return; }
      navigatedAway = true;

      callback?.Invoke(new MainSubMenuResult { Result = MainSubMenuResult.ResultType.Settings });
    }

    public void OnHowToButtonClick()
    {
      if (SceneLoader.InTransition || navigatedAway) { return; }
      navigatedAway = true;

      callback?.Invoke(new MainSubMenuResult { Result = MainSubMenuResult.ResultType.Howto });
    }

    public void OnAboutButtonClick()
    {
      if (SceneLoader.InTransition || navigatedAway) { return; }
      navigatedAway = true;

      callback?.Invoke(new MainSubMenuResult { Result = MainSubMenuResult.ResultType.About });
    }

    private void Awake()
    {
      _instance = this;
    }
    public static void Open(bool back, System.Action<MainSubMenuResult> result)
    {
      SceneLoader.LoadScene("MobileMainSubMenu", false, back,
           () => { MenuContainer.BindMenu(_instance); },
           (scene) =>
           {
             _instance.callback = result;
           });
    }


  }
}
