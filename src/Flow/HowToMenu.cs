/*
 * Runs a two-page help menu in which tab buttons switch between an instructions page and a
 * powerups page with a cross-fade. A back press or Escape reports one Back result. Start shows the
 * instructions page without animation. Each tab click records the new page at once and restarts
 * the fade coroutine, so a rapid click interrupts the running transition instead of queueing
 * behind it. Open loads the scene, binds the instance to the menu container and stores the
 * callback once the scene is loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Flow
{
	public class HowToMenu : MonoBehaviour, IMenu
	{
		public class HowToMenuResult
		{
			public enum ResultType
			{
				Back,
			}

			public ResultType Result;
		}

		public enum HowToPage
		{
			Instructions,
			Powerups,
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
				return "How To";
			}
		}

		public Mobile.SelectableButton InstructionsButton;
		public Mobile.SelectableButton PowerupsButton;

		public GameObject InstructionsGO;
		public GameObject PowerupsGO;

		public CanvasGroup InstructionsCG;
		public CanvasGroup PowerupsCG;

		private HowToPage currentPage;
		private bool navigatedAway;

		private Coroutine transitionRoutine;

		private Action<HowToMenuResult> callback;

		private static HowToMenu _instance;

		public void OnBackButtonClick()
		{
			if (Mobile.SceneLoader.InTransition || navigatedAway) return;
			navigatedAway = true;
			callback?.Invoke(new HowToMenuResult { Result = HowToMenuResult.ResultType.Back });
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

		public void OnInstructionsButtonClick()
		{
			if (currentPage == HowToPage.Instructions)
				return;

			// The running fade is stopped first so that two coroutines never drive the same canvas
			// groups.
			if (transitionRoutine != null) StopCoroutine(transitionRoutine);

			currentPage = HowToPage.Instructions;
			// Only the other tab's IsOn is cleared here.
			PowerupsButton.IsOn = false;
			transitionRoutine = StartCoroutine(TransitionPage(HowToPage.Instructions));
		}

		public void OnPowerupsButtonClick()
		{
			if (currentPage == HowToPage.Powerups)
				return;

			if (transitionRoutine != null) StopCoroutine(transitionRoutine);

			currentPage = HowToPage.Powerups;
			InstructionsButton.IsOn = false;
			transitionRoutine = StartCoroutine(TransitionPage(HowToPage.Powerups));
		}

		private IEnumerator TransitionPage(HowToPage page, float d = 0.5f)
		{
			GameObject inGO = null;
			GameObject outGO = null;
			CanvasGroup inCG = null;
			CanvasGroup outCG = null;

			switch (page)
			{
				case HowToPage.Instructions:
				{
					inCG = InstructionsCG;
					inGO = InstructionsGO;
					outCG = PowerupsCG;
					outGO = PowerupsGO;

					break;
				}
				case HowToPage.Powerups:
				{
					inCG = PowerupsCG;
					inGO = PowerupsGO;
					outCG = InstructionsCG;
					outGO = InstructionsGO;

					break;
				}
			}

			// Each transition starts from a fixed state, with the incoming page hidden and the
			// outgoing page fully visible. This also resets a fade that was interrupted midway.
			inGO.SetActive(false);

			outCG.alpha = 1;
			outGO.SetActive(true);

			// The duration is split evenly. With the default d of 0.5, the outgoing page fades out
			// over 0.25 s and then the incoming page fades in over 0.25 s.
			var halfD = d / 2f; 

			var t = 0f;
			while (t < halfD)
			{
				t += Time.deltaTime;

				var tt = t / halfD;

				outCG.alpha = 1f - tt;

				yield return null;
			}

			// The end alpha is set after each loop, because the last step can carry t past halfD.
			outCG.alpha = 0;
			outGO.SetActive(false);

			inCG.alpha = 0;
			inGO.SetActive(true);

			t = 0f;
			while (t < halfD)
			{
				t += Time.deltaTime;

				var tt = t / halfD;

				inCG.alpha = tt;

				yield return null;
			}

			inCG.alpha = 1;

			transitionRoutine = null;
		}

		/// <summary>
		/// Sets both pages, both tab states and currentPage without animation. It does not stop a
		/// transition that is already running.
		/// </summary>
		public void SetPageImmediate(HowToPage page)
		{
			switch (page)
			{
				case HowToPage.Instructions:
				{
					InstructionsCG.alpha = 1;
					InstructionsGO.SetActive(true);
					PowerupsCG.alpha = 0;
					PowerupsGO.SetActive(false);

					InstructionsButton.IsOn = true;
					PowerupsButton.IsOn = false;

					break;
				}
				case HowToPage.Powerups:
				{
					InstructionsCG.alpha = 0;
					InstructionsGO.SetActive(false);
					PowerupsCG.alpha = 1;
					PowerupsGO.SetActive(true);

					InstructionsButton.IsOn = false;
					PowerupsButton.IsOn = true;

					break;
				}
			}

			currentPage = page;
		}

		private void Awake()
		{
			_instance = this;
		}

		private void Start()
		{
			SetPageImmediate(HowToPage.Instructions);
		}

		public static void Open(bool back, Action<HowToMenuResult> result)
		{
			Mobile.SceneLoader.LoadScene("MobileHowToMenu", forward: false, back: back,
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
