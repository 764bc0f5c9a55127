/*
 * Shows the settings screen: on/off toggles that mirror GameOptions and, outside a game session, a
 * list of selectable server regions. Awake seeds the toggles and starts an asynchronous region
 * fetch. Once the scene has loaded, Open sets InSession and the result callback. Region buttons
 * are rebuilt from the fetched list each time they are displayed, and a click leaves only that
 * button on and stores the choice through RegionRetreiver.
 */
using System.Collections.Generic;
using Mobile;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Util;

namespace Flow
{
  public class SettingsMenu : MonoBehaviour, IMenu
  {
    public GameObject TextButtonPrefab;
    public Transform RegionParentTransform;
    public GameObject RegionContainer;
    public GameObject RegionBottomSpacer;

    public OnOffToggle SoundToggle;
    public OnOffToggle MagnifierToggle;
    public OnOffToggle QualityToggle;
    public OnOffToggle BatterySaveToggle;
    public OnOffToggle ChatToggle;

    private bool _inSession = false;

    private bool navigatedAway;
    private System.Action<SettingsMenuResult> callback;
    private static SettingsMenu _instance;


    /// <summary>
    /// Carries no data, because going back is the only outcome this menu reports.
    /// </summary>
    public class SettingsMenuResult
    {

    }

    /// <summary>
    /// Setting true hides the region list. Setting false fetches the regions again and rebuilds the
    /// list when the fetch calls back.
    /// </summary>
    public bool InSession
    {
      get => _inSession;
      set
      {
        _inSession = value;

        if (_inSession)
        {
          DisplayNoRegions();
        }
        else
        {
          RegionRetreiver.GetAndCacheRegionsSorted((regions) =>
          {
            DisplayRegions(regions, RegionRetreiver.GetCurrentRegionIndex());
          });
        }
      }
    }
    public bool HasTop => true;
    public bool HasBottomAd => Mobile.Ads.AdManager.AdsEnabled;
    public bool HasBackButton => true;
    public bool HasHamburgerButton => false;
    public string LocationText { get => "Settings"; }

    public void OnBackButtonClick()
    {
      if (SceneLoader.InTransition || navigatedAway) { return; }

      navigatedAway = true;
      callback?.Invoke(new SettingsMenuResult());
    }

    public void OnHamburgerButtonClick() { }

    private void Update()
    {
      // Escape is routed through OnBackButtonClick, whose guard drops presses during a transition
      // or after the menu has already reported.
      if (Input.GetKeyDown(KeyCode.Escape)) { OnBackButtonClick(); }
    }

    /// <summary>
    /// Regions start hidden and appear only after the fetch calls back, unless the menu is in a
    /// session by then.
    /// </summary>
    private void Awake()
    {
      _instance = this;

      DisplayNoRegions();
      RegionRetreiver.GetAndCacheRegionsSorted((regions) =>
      {
        if (!_inSession)
          DisplayRegions(regions, RegionRetreiver.GetCurrentRegionIndex());
      });

      SoundToggle.IsOn = GameOptions.Sound;
      MagnifierToggle.IsOn = GameOptions.Magnifier;
      QualityToggle.IsOn = GameOptions.CurrentQuality == GameOptions.QualityPreset.HQ;
      ChatToggle.IsOn = GameOptions.MobileChat;
      BatterySaveToggle.IsOn = GameOptions.BatterySave;
    }

    private void DisplayNoRegions()
    {
      GO.Deactivate(RegionContainer);
      GO.Deactivate(RegionBottomSpacer);
    }

    private List<SelectableButton> regionButtons;
    private void DisplayRegions(List<Monolith.GameLiftClientAPI.GetRegionsResponse.Region> regions, int currentSelectedIndex)
    {
      // Old buttons are destroyed first, so repeated displays from Awake and from the InSession
      // setter do not stack duplicate rows.
      for (int i = RegionParentTransform.childCount - 1; i >= 0; i--)
      {
        Destroy(RegionParentTransform.GetChild(i).gameObject);
      }

      regionButtons = new List<SelectableButton>(regions.Count);

      for (int i = 0; i < regions.Count; i++)
      {
        var button = Instantiate(TextButtonPrefab, RegionParentTransform).GetComponent<SelectableButton>();
        button.Caption = regions[i].name;
        button.Index = i;
        button.OnSelected.AddListener(OnRegionClick);
        regionButtons.Add(button);
      }

      // A negative index means no region is chosen yet, so all buttons stay off. Otherwise it
      // selects by position; for example, index 2 turns on the third region.
      if (RegionRetreiver.GetCurrentRegionIndex() >= 0)
      {
        regionButtons[RegionRetreiver.GetCurrentRegionIndex()].IsOn = true;
      }

      GO.Activate(RegionContainer);
      GO.Activate(RegionBottomSpacer);
    }

    private void OnRegionClick(int index)
    {
      // Turns off every button except the clicked one, so the list behaves as a single choice.
      for (int i = 0; i < RegionParentTransform.childCount; i++)
      {
        if (i == index) continue;
        regionButtons[i].IsOn = false;
      }

      RegionRetreiver.SetRegion(index);
    }

    public void OnSoundToggleChange(bool value)
    {
      GameOptions.Sound = value;
    }

    public void OnMagnifierToggleChange(bool value)
    {
      GameOptions.Magnifier = value;
    }

    public void OnChatToggleChange(bool value)
    {
      GameOptions.MobileChat = value;
    }

    public void OnQualityToggleChange(bool value)
    {
      // Quality goes through AdjustQuality rather than a plain setter; true corresponds to the HQ
      // preset that Awake checks.
      GameOptions.AdjustQuality(value);
    }

    public void OnBatterySaveToggleChange(bool value)
    {
      GameOptions.BatterySave = value;
    }

    public static void Open(bool inSession, bool back, System.Action<SettingsMenuResult> result)
    {
      SceneLoader.LoadScene("MobileSettingsMenu", false, back,
           () => { MenuContainer.BindMenu(_instance); },
           (scene) =>
           {
             // Assigning InSession runs its setter, so the region list is hidden or refetched for
             // the caller's session state before the menu is bound again.
             _instance.InSession = inSession;
             _instance.callback = result;
             MenuContainer.BindMenu(_instance);
           });
    }
  }
}
