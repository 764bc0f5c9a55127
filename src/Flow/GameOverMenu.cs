/*
 * Shows the end-of-life statistics screen and turns the player's choice into one
 * GameoverMenuResult for the flow code. Open loads the scene and binds the instance to the menu
 * container. Once the scene is loaded, it fills the texts, the graph and the rewarded-respawn
 * button before storing the callback. The actionIsDone flag lets only one of Back, Respawn or
 * RewardedRespawn through. A rewarded attempt is the exception: it hands over a cancel action that
 * reopens the buttons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using Mobile.Ads;
using Mobile;
using Util;

namespace Flow
{
	public class GameOverMenu : MonoBehaviour, IMenu
	{
		/// <summary>
		/// The result passed to the flow. The optional cancel action lets the receiver undo the
		/// menu's one-action lock, and Cancel does nothing when no action was given.
		/// </summary>
		public class GameoverMenuResult
		{
			public enum ResultType
			{
				Back,
				Respawn,
				RewardedRespawn,
			}

			public ResultType Result;

			private Action _cancel;

			public void Cancel()
			{
				_cancel?.Invoke();
			}

			public GameoverMenuResult(Action onCancel = null)
			{
				_cancel = onCancel;
			}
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
				return "Progress";
			}
		}

		public TMP_Text TopPositionText;
		public TMP_Text BestScoreText;
		public TMP_Text TimeAliveText;
		public TMP_Text CellsSpawnedText;
		public TMP_Text CellsLeechedText;
		public TMP_Text RewardedRespawnText;

		public MobileProgressGraph ProgressGraph;

		public ScrollRect Scrollrect;

		public GameObject RewardedRespawnButtonGO;
		public GameObject RewardedRespawnSpacerGO;

		public TextButton RewardedRespawnButton;

		private int scoreForSharing;

		private Action<GameoverMenuResult> callback;

		/// <summary>
		/// Blocks further button results once one has been sent. Only the cancel action from the
		/// rewarded path clears it again.
		/// </summary>
		private bool actionIsDone = false;

		private static GameOverMenu _instance;

		public void OnBackButtonClick()
		{
			if (actionIsDone) return;

			callback?.Invoke(new GameoverMenuResult
			{
				Result = GameoverMenuResult.ResultType.Back,
			});

			actionIsDone = true;
		}

		public void OnHamburgerButtonClick()
		{
			
		}

		public void OnRespawnButtonClick()
		{
			if (actionIsDone)
			{
				Debug.Log("Action already done");
				return;
			}

			callback?.Invoke(new GameoverMenuResult
			{
				Result = GameoverMenuResult.ResultType.Respawn,
			});

			actionIsDone = true;
		}

		public void OnRewardedRespawnButtonClick()
		{
			if (actionIsDone) return;

			// Set before the callback runs, so a second click while the ad plays sends nothing.
			// The cancel closure below resets it if the flow calls Cancel.
			actionIsDone = true;

			Debug.Log("OnRewardedRespawnButtonClick");

			void cancel()
			{
				Debug.Log("Cancel, setting actionIsDone to false");
				actionIsDone = false;
			}

			var result = new GameoverMenuResult(onCancel: cancel);
			result.Result = GameoverMenuResult.ResultType.RewardedRespawn;

			callback?.Invoke(result);
		}

		public void OnShareButtonClick()
		{
			BranchManager.Instance.ShareApp(BestScoreText.text);
		}

		private void Start()
		{
			// A normalizedPosition of (1,1) puts a vertical list at its top.
			Scrollrect.normalizedPosition = Vector2.one;
		}

		private void Awake()
		{
			_instance = this;
		}

		private void Init(FungiStatsSampler statsSampler, int bestRank, bool rewardedRespawnAllowed)
		{
			TopPositionText.text = "#" + bestRank;

			BestScoreText.text = Formatting.FormatScore(statsSampler.MaxScore);

			TimeAliveText.text = Formatting.FormatTimeAlive(statsSampler.TimeAlive);

			CellsSpawnedText.text = statsSampler.CellsSpawned.ToString();

			CellsLeechedText.text = statsSampler.CellsLeeched.ToString();

			RewardedRespawnText.text = Mobile.Ads.AdManager.AdsEnabled ? "Watch video ad and respawn bigger" : "Respawn bigger";

			GO.SetActive(RewardedRespawnButtonGO, rewardedRespawnAllowed);
			GO.SetActive(RewardedRespawnSpacerGO, rewardedRespawnAllowed);

			if (rewardedRespawnAllowed)
			{
				StartCoroutine(FlashRewardedRespawnButton());
			}

			// The graph is filled only after the end of the frame, and the scroll position is
			// reset to the top again after that.
			StartCoroutine(WaitFrameAndSetGraph(statsSampler));
		}

		private IEnumerator WaitFrameAndSetGraph(FungiStatsSampler statsSampler)
		{
			yield return new WaitForEndOfFrame();

			ProgressGraph.SetGraph(statsSampler.GetGraphOnce());
			Scrollrect.normalizedPosition = Vector2.one;
		}

		/// <summary>
		/// Runs three rounds. Each round waits 3 s and then alternates the button between normal
		/// and gray three times at 0.5 s steps, giving 6 s per round and 18 s in all. The button
		/// ends gray.
		/// </summary>
		private IEnumerator FlashRewardedRespawnButton()
		{
			for (var i = 0; i < 3; i++)
			{
				yield return new WaitForSeconds(3);
				RewardedRespawnButton.SetIsGray(false);
				yield return new WaitForSeconds(0.5f);
				RewardedRespawnButton.SetIsGray(true);
				yield return new WaitForSeconds(0.5f);
				RewardedRespawnButton.SetIsGray(false);
				yield return new WaitForSeconds(0.5f);
				RewardedRespawnButton.SetIsGray(true);
				yield return new WaitForSeconds(0.5f);
				RewardedRespawnButton.SetIsGray(false);
				yield return new WaitForSeconds(0.5f);
				RewardedRespawnButton.SetIsGray(true);
				yield return new WaitForSeconds(0.5f);
			}
		}

		/// <summary>
		/// Init runs in onLoaded with the arguments captured here. The value of back chooses the
		/// reverse slide direction over the forward one.
		/// </summary>
		public static void Open(FungiStatsSampler statsSampler, int bestRank, bool rewardedRespawnAllowed, bool back, Action<GameoverMenuResult> result)
		{
			SceneLoader.LoadScene("MobileGameOverMenu", forward: !back, back: back,
				onLoad: () =>
				{
					MenuContainer.BindMenu(_instance);
				},
				onLoaded: (scene) =>
				{
					_instance.Init(statsSampler, bestRank, rewardedRespawnAllowed);
					_instance.callback = result;
				});
		}
	}
}
