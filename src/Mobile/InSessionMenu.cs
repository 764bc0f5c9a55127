/*
 * A modal in-game menu with a main page, a how-to page and a settings page, all shown in one panel
 * that resizes. Open picks the first page, stores the callback, turns off viewport input and fades
 * MyCG in. Close fades it out, turns input back on and hands an InSessionMenuResult to the
 * callback, and the static IsOpen flag makes a second close do nothing. A page change runs
 * TransitionPage: the old page fades out, the panel height animates to the new page's constant,
 * then the new page fades in. The settings toggles copy their values from GameOptions, and each
 * toggle handler writes its value back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Mobile
{
	public class InSessionMenu : MonoBehaviour
	{
		/// <summary>
		/// Tells the Open caller how the menu ended: Invite, Close or Quit.
		/// </summary>
		public class InSessionMenuResult {
			public enum ResultType {
				Invite,
				Close,
				Quit,
			}
			public ResultType Result;
		}

		// Container ref
		public CanvasGroup MenuCG;
		public CanvasGroup HowToCG;
		public GameObject MenuGO;
		public GameObject HowToGO;
		public CanvasGroup SettingsCG;
		public GameObject SettingsGO;

		// Button refs
		public OnOffToggle SoundToggle;
		public OnOffToggle MagnifierToggle;
		public OnOffToggle QualityToggle;
		public OnOffToggle BatterySaveToggle;
		public OnOffToggle ChatToggle;

		// Main refs
		public CanvasGroup MyCG;
		public Image BackgroundImage;
		public RectTransform MyRT;
		public TMPro.TMP_Text TitleText;

		// consts
		public const int HowToHeight = 1000;
		/// <summary>
		/// Panel heights for each page, written to MyRT.sizeDelta.y at once by the Init*Page
		/// methods and animated by TransitionPage.
		/// </summary>
		public const int MenuHeight = 600;
		public const int SettingsHeight = 975;

		private const string HowToTitle = "HOW TO";
		private const string SettingsTitle = "SETTINGS";

		// State management
		public enum InSessionMenuPage {
			Menu,
			HowTo,
			Settings,
		}
		/// <summary>
		/// The click handlers set this when a transition starts, not when it ends, so a second
		/// click on the same page is ignored even in the middle of the fade.
		/// </summary>
		private InSessionMenuPage currentPage;

		private Action<InSessionMenuResult> callback;
		private Coroutine transitionRoutine;

		/// <summary>
		/// Static, so every menu instance shares it; Start, Close and Open all read or write it.
		/// </summary>
		public static bool IsOpen { get; private set; }

		void Awake() {
			SetBorder();
			InitSettingsToggles();
		}

		private void SetBorder() {
			BackgroundImage.sprite = BorderCreator.CreateMenu(100, 100, 40, 2, Theme.LineColor, Color.white);
		}

		void Start() {
			InitFirstPage();

			// Stays active when Open has already set IsOpen, so a menu opened before its first
			// Start remains visible.
			if (!IsOpen) {
				Util.GO.Deactivate(gameObject);
			}
		}

		private void InitFirstPage() {
			currentPage = InSessionMenuPage.Menu;
			// Keeps the current width and changes only the height.
			MyRT.sizeDelta = new Vector2(MyRT.rect.width, MenuHeight);
			Util.GO.Activate(MenuGO);
			Util.GO.Deactivate(HowToGO);
			Util.GO.Deactivate(SettingsGO);
			MenuCG.alpha = 1;
			TitleText.text = string.Empty;
		}

		private void InitHowToPage() {
			currentPage = InSessionMenuPage.HowTo;
			MyRT.sizeDelta = new Vector2(MyRT.rect.width, HowToHeight);
			Util.GO.Deactivate(MenuGO);
			Util.GO.Deactivate(SettingsGO);
			Util.GO.Activate(HowToGO);
			HowToCG.alpha = 1;
			TitleText.text = HowToTitle;
		}

		private void InitSettingsPage() {
			currentPage = InSessionMenuPage.Settings;
			MyRT.sizeDelta = new Vector2(MyRT.rect.width, SettingsHeight);
			Util.GO.Deactivate(MenuGO);
			Util.GO.Deactivate(HowToGO);
			Util.GO.Activate(SettingsGO);
			SettingsCG.alpha = 1;
			TitleText.text = SettingsTitle;

			InitSettingsToggles();
		}

		public void OnHowToButtonClick() {
			if (currentPage == InSessionMenuPage.HowTo) {
				return;
			}

			if (transitionRoutine != null) {
				StopCoroutine(transitionRoutine);
			}

			// The title switches at once, while the page content is still fading.
			TitleText.text = HowToTitle;

			transitionRoutine = StartCoroutine(TransitionPage(InSessionMenuPage.HowTo));
			currentPage = InSessionMenuPage.HowTo;
		}

		public void OnSettingsButtonClick() {
			if (currentPage == InSessionMenuPage.Settings) {
				return;
			}

			if (transitionRoutine != null) {
				StopCoroutine(transitionRoutine);
			}

			// The toggles are refreshed before the page fades in, so they show the current
			// GameOptions.
			InitSettingsToggles();
			TitleText.text = SettingsTitle;

			transitionRoutine = StartCoroutine(TransitionPage(InSessionMenuPage.Settings));
			currentPage = InSessionMenuPage.Settings;
		}

		public void OnInviteButtonClick() {
			// Shares an invite only when MobileClient can supply the player name, queue and room;
			// otherwise it just logs a warning.
			if (MobileClient.Instance.GetInviteParams(out string playerName, out string queueName, out string roomId)) {
				BranchManager.Instance.ShareInvite(playerName, roomId, queueName);
			} else {
				Debug.LogWarning("Unable to retreive invite params");
			}
		}

		public void OnQuitButtonClick() {
			Close(new InSessionMenuResult() { Result = InSessionMenuResult.ResultType.Quit });
		}

		public void OnCrossButtonClick() {
			Close(new InSessionMenuResult() { Result = InSessionMenuResult.ResultType.Close });
		}

		void Update() {
			if (Input.GetKeyDown(KeyCode.Escape)) {
				Close(new InSessionMenuResult() { Result = InSessionMenuResult.ResultType.Close });
			}
			if (Input.GetMouseButtonDown(0)) {
				// A press closes the menu when Util.Misc.OnGameObject reports that the mouse
				// position is not on this menu.
				if (!Util.Misc.OnGameObject(Input.mousePosition, gameObject))
					Close(new InSessionMenuResult() { Result = InSessionMenuResult.ResultType.Close });
			}
		}

		Coroutine fadeRoutine;
		/// <summary>
		/// When howto is true the menu opens on the how-to page and the bottom ad manager is not
		/// told about it; otherwise it opens on the main page.
		/// </summary>
		public void Open(Action<InSessionMenuResult> result, bool howto = false) {
			ViewportController.Instance.DisableInput = true;

			if (howto) {
				InitHowToPage();
			} else {
				InitFirstPage();
			}
			callback = result;
			IsOpen = true;
			// Alpha is reset to 0 so the fade-in always starts from invisible, whatever alpha a
			// cut-off fade left behind.
			MyCG.alpha = 0;
			Util.GO.Activate(gameObject);
			// This stops a close fade still running, whose onFinish would otherwise deactivate the
			// menu just after it reopens.
			if (fadeRoutine != null) {
				StopCoroutine(fadeRoutine);
			}
			fadeRoutine = StartCoroutine(FadeMe(1, null, 0.33f));
			if (!howto) {
				Ads.BottomAdManager.Instance.OnIngameMenuOpen();
			}
		}

		public void Close(InSessionMenuResult result) {
			// A menu already closing (or never opened) ignores a second close, so the callback runs
			// once.
			if (!IsOpen) {
				return;
			}
			ViewportController.Instance.DisableInput = false;

			if (fadeRoutine != null) {
				StopCoroutine(fadeRoutine);
			}
			// The object is deactivated only after the 0.33 s fade-out ends.
			fadeRoutine = StartCoroutine(FadeMe(0, () => {
				Util.GO.Deactivate(gameObject);
			}, 0.33f));
			// IsOpen is cleared and the callback runs at once, before the fade ends; callback must
			// have been set by Open.
			IsOpen = false;
			callback.Invoke(result);
			Ads.BottomAdManager.Instance.OnIngameMenuClose();
		}

		// closes without calling the callback
		public void CloseWithout() {
			// Hides the menu at once, with no fade and no callback, and does not check IsOpen
			// first.
			IsOpen = false;
			Util.GO.Deactivate(gameObject);
			Ads.BottomAdManager.Instance.OnIngameMenuClose();
			ViewportController.Instance.DisableInput = false;
		}

		/// <summary>
		/// d is split into three equal phases (fade out, resize, fade in); with the default 0.5 s
		/// each phase lasts about 0.167 s.
		/// </summary>
		private IEnumerator TransitionPage(InSessionMenuPage page, float d = 0.5f) {
			CanvasGroup fadeInCG = null;
			GameObject fadeInGO = null;
			CanvasGroup fadeOutCG = null;
			GameObject fadeOutGO = null;

			// Fade toggle VG
			switch (page) {
				case InSessionMenuPage.Menu:
					fadeInCG = MenuCG;
					fadeInGO = MenuGO;
					fadeOutCG = HowToCG;
					fadeOutGO = HowToGO;
					break;
				case InSessionMenuPage.HowTo:
					fadeInCG = HowToCG;
					fadeInGO = HowToGO;
					fadeOutCG = MenuCG;
					fadeOutGO = MenuGO;
					break;
				case InSessionMenuPage.Settings:
					fadeInCG = SettingsCG;
					fadeInGO = SettingsGO;
					fadeOutCG = MenuCG;
					fadeOutGO = MenuGO;
					break;
			}
			// The incoming page is hidden at once, then the outgoing page in fadeOutCG fades from 1
			// to 0.
			fadeInGO.SetActive(false);
			fadeOutCG.alpha = 1;
			fadeOutGO.SetActive(true);

			var half = d / 3;
			float t = 0;
			while (t < half) {
				t += Time.deltaTime;
				var f = t / half;
				fadeOutCG.alpha = 1 - f;
				yield return null;
			}
			fadeOutCG.alpha = 0;
			fadeOutGO.SetActive(false);

			// resize
			var currSize = new Vector2(MyRT.rect.width, MyRT.rect.height);
			Vector2 dSize;
			switch (page) {
				case InSessionMenuPage.Menu:
					dSize = new Vector2(MyRT.rect.width, MenuHeight);
					break;
				case InSessionMenuPage.HowTo:
					dSize = new Vector2(MyRT.rect.width, HowToHeight);
					break;
				case InSessionMenuPage.Settings:
					dSize = new Vector2(MyRT.rect.width, SettingsHeight);
					break;
				default:
					dSize = new Vector2(MyRT.rect.width, MenuHeight);
					break;
			}
			t = 0;
			while (t < half) {
				t += Time.deltaTime;
				var f = t / half;

				// Vector2.Lerp clamps f to 1, so the last frame's overshoot does no harm; the line
				// after the loop then sets the exact size.
				MyRT.sizeDelta = Vector2.Lerp(currSize, dSize, f);

				yield return null;
			}
			MyRT.sizeDelta = dSize;

			// Fade in and only when done set as active
			fadeInCG.alpha = 0;
			fadeInGO.SetActive(true);
			t = 0;
			while (t < half) {
				t += Time.deltaTime;
				var f = t / half;
				fadeInCG.alpha = f;
				yield return null;
			}
			fadeInCG.alpha = 1;
			// A null transitionRoutine means no transition is running, so the click handlers have
			// nothing to stop.
			transitionRoutine = null;
		}

		/// <summary>
		/// Eases MyCG.alpha from its current value to target over d seconds. It then sets target
		/// exactly, clears fadeRoutine and runs onFinish. Because the start value is read live, a
		/// fade that interrupts another carries on from the alpha that fade left.
		/// </summary>
		private IEnumerator FadeMe(float target, Action onFinish = null, float d = 0.33f) {
			float t = 0;
			float start = MyCG.alpha;
			while (t < d) {
				t += Time.deltaTime;
				// Mathf.SmoothStep clamps t / d to 0..1, so the final frame cannot overshoot
				// target.
				MyCG.alpha = Mathf.SmoothStep(start, target, t / d);
				yield return null;
			}
			MyCG.alpha = target;
			fadeRoutine = null;

			if (onFinish != null) {
				onFinish();
			}
		}


		//
		// Settings actions
		//

		public void OnSoundToggleChange(bool value) {
			GameOptions.Sound = value;
		}

		public void OnMagnifierToggleChange(bool value) {
			GameOptions.Magnifier = value;
		}

		public void OnQualityToggleChange(bool value) {
			// Quality is set through AdjustQuality; InitSettingsToggles reads it back as on only
			// when CurrentQuality is HQ.
			GameOptions.AdjustQuality(value);
		}

		public void OnBatterySaveToggleChange(bool value) {
			GameOptions.BatterySave = value;
		}

		public void OnChatToggle(bool value)
		{
			GameOptions.MobileChat = value;
		}

		/// <summary>
		/// Copies GameOptions into the toggles. It runs in Awake, in InitSettingsPage and before
		/// the transition to the settings page.
		/// </summary>
		private void InitSettingsToggles() {
			SoundToggle.IsOn = GameOptions.Sound;
			MagnifierToggle.IsOn = GameOptions.Magnifier;
			QualityToggle.IsOn = GameOptions.CurrentQuality == GameOptions.QualityPreset.HQ;
			BatterySaveToggle.IsOn = GameOptions.BatterySave;
			ChatToggle.IsOn = GameOptions.MobileChat;
		}

	}
}
