/*
 * Runs a menu screen with a back action and three buttons that open external web pages. The flow
 * code opens it through the static Open, which loads its scene, binds the instance to the menu
 * container and stores a result callback. A back press or Escape reports one Back result through
 * that callback.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

namespace Flow
{
	public class AboutMenu : MonoBehaviour, IMenu
	{
		public class AboutMenuResult
		{
			public enum ResultType
			{
				Back,
			}

			public ResultType Result;
		}

		public bool HasTop
		{
			get
			{
				return true;
			}
		}
		public bool HasBottomAd
		{
			get
			{
				return Mobile.Ads.AdManager.AdsEnabled;
			}
		}
		public bool HasBackButton
		{
			get
			{
				return true;
			}
		}
		public bool HasHamburgerButton
		{
			get
			{
				return false;
			}
		}
		public string LocationText
		{
			get
			{
				return "About";
			}
		}


		/// <summary>
		/// Set by the first accepted back press, so that later presses or Escape during the same
		/// visit do not report Back again.
		/// </summary>
		private bool navigatedAway;

		private Action<AboutMenuResult> callback;

		private static AboutMenu _instance;

		public void OnBackButtonClick()
		{
			// Back is ignored while a scene transition runs, so a second navigation cannot start
			// mid-slide.
			if (Mobile.SceneLoader.InTransition || navigatedAway) return;
			navigatedAway = true;
			callback?.Invoke(new AboutMenuResult { Result = AboutMenuResult.ResultType.Back });
		}

		public void OnHamburgerButtonClick()
		{

		}

		private void Update()
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				OnBackButtonClick();
			}
		}

		public void OnCynovanWebsiteButtonClick()
		{
			Application.OpenURL("https://www.studio.example");
		}

		public void OnFacebookButtonClick()
		{
			Application.OpenURL("https://www.facebook.com/example.game");
		}

		public void OnRedditButtonClick()
		{
			Application.OpenURL("https://www.reddit.com/r/example_game");
		}

		private void Awake()
		{
			_instance = this;
		}

		public static void Open(bool back, Action<AboutMenuResult> result)
		{
			// Both callbacks read _instance, which Awake assigns, so they depend on the loaded
			// scene's menu having woken first.
			Mobile.SceneLoader.LoadScene("MobileAboutMenu", forward: false, back: back,
				() =>
				{
					Mobile.MenuContainer.BindMenu(_instance);
				},
				(scene) =>
				{
					_instance.callback = result;
				});
		}

	}
}
