/*
 * Drives the app's menu and session flow as a chain of callbacks: each Open method loads a menu
 * and passes a Handle method that receives that menu's result and picks the next screen. Starting
 * a game closes the menus and shows the loader. It then waits one slide duration before asking the
 * mobile client to start. The client's game-over, session-end and error hooks lead back into this
 * class. The menu container's InSession and InGameOver flags follow these steps, and the ad
 * managers are told when a session starts, ends or respawns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Mobile.Ads;

namespace Flow
{
	public class FlowManager : MonoBehaviour
	{
		/// <summary>
		/// Fixed to false. It controls Unity logging in Awake and whether an access key is sent
		/// when a game starts.
		/// </summary>
		public bool DevelopmentBuild
		{
			get
			{
				return false;
			}
		}

		public bool InSession
		{
			get
			{
				return MobileClient.InSession;
			}
		}

		public Mobile.MobileClient MobileClient;

		public string Region;

		private void Awake()
		{
			Mobile.MenuContainer.LoadOnce();

			Application.runInBackground = true;

			Debug.unityLogger.logEnabled = DevelopmentBuild;
		}

		private void Start()
		{
			Mobile.MenuContainer.RecalcCachedRect();

			// The first main menu slides in slowly, and HandleMainMenuResult turns this off once
			// the player leaves the main menu.
			Mobile.SceneLoader.SlowSlide = true;

			OpenMainMenu();

			Mobile.Ads.AdManager.Instance.InitializeAds();

			RegionRetreiver.Init();
		}

		private void HandleMainMenuResult(MainMenu.MainMenuResult result)
		{
			Mobile.SceneLoader.SlowSlide = false;
			
			switch (result.Result)
			{
				case MainMenu.MainMenuResult.ResultType.Play:
				{
					StartGame(result.Playername);
					break;
				}
				case MainMenu.MainMenuResult.ResultType.Submenu:
				{
					OpenMainSubMenu();
					break;
				}
			}
		}

		private void HandleMainSubMenuResult(MainSubMenu.MainSubMenuResult result)
		{
			switch (result.Result)
			{
				case MainSubMenu.MainSubMenuResult.ResultType.Back:
				{
					OpenMainMenu(back: true);
					break;
				}
				case MainSubMenu.MainSubMenuResult.ResultType.Settings:
				{
					OpenSettingsMenu();
					break;
				}
				case MainSubMenu.MainSubMenuResult.ResultType.About:
				{
					OpenAboutMenu();
					break;
				}
				case MainSubMenu.MainSubMenuResult.ResultType.Howto:
				{
					OpenHowToMenu();
					break;
				}
			}
		}

		private void HandleAboutMenuResult(AboutMenu.AboutMenuResult result)
		{
			switch (result.Result)
			{
				case AboutMenu.AboutMenuResult.ResultType.Back:
				{
					OpenMainSubMenu(back: true);
					break;
				}
			}
		}

		private void HandleHowToMenuResult(HowToMenu.HowToMenuResult result)
		{
			OpenMainSubMenu(back: true);
		}

		private void HandleSettingsMenuResult(SettingsMenu.SettingsMenuResult result)
		{
			OpenMainSubMenu(back: true);
		}

		private void OpenMainMenu(bool back = false, string errorMsg = null)
		{
			// Every return to the main menu closes the loader first, including returns after an
			// error or a session end.
			Loading.Close();

			MainMenu.Open(back, errorMsg, HandleMainMenuResult);
		}

		private void OpenMainSubMenu(bool back = false)
		{
			MainSubMenu.Open(back, HandleMainSubMenuResult);
		}

		private void OpenAboutMenu(bool back = false)
		{
			AboutMenu.Open(back, HandleAboutMenuResult);
		}

		private void OpenHowToMenu(bool back = false)
		{
			HowToMenu.Open(back, HandleHowToMenuResult);
		}

		private void OpenSettingsMenu(bool back = false)
		{
			SettingsMenu.Open(InSession, back, HandleSettingsMenuResult);
		}

		private void StartGame(string playerName)
		{
			GameOptions.NativeSetLastUsedPlayername(playerName);

			var startGameParams = new Mobile.MobileClientStartGameParameters
			{
				PlayerName = playerName,
				DevelopmentBuild = DevelopmentBuild,
				AccessKey = DevelopmentBuild ? "<access-key>" : null,
				QueueName = RegionRetreiver.GetCurrentRegionName(),
			};

			// An invitation replaces the region-based queue with its own queue and room id, and is
			// consumed before the game starts.
			if (Mobile.InviteParams.HasInvite)
			{
				Debug.Log("Using invitation");

				startGameParams.QueueName = Mobile.InviteParams.QueueName;
				startGameParams.RoomId = Mobile.InviteParams.RoomId;

				Mobile.InviteParams.Consume();
			}
			
			Mobile.MenuContainer.RecalcCachedRect();

			// The current menu slides out forward while the loading overlay fades in. An
			// interstitial ad may open on top, and its completion only logs.
			Mobile.SceneLoader.CloseLastScene(forward: true, back: false);

			Loading.Open();

			if (Mobile.Ads.AdManager.Instance.ShouldDisplayInterstitialAd(Mobile.Ads.AdManager.Interruptions.DuringLoading))
			{
				Debug.Log("Displaying ad during load");
				InsterstitialAdManager.Instance.Open(() =>
				{
					Debug.Log("Fullscreen ad finished");
				});
			}

			// The client is started only after one slide duration has passed. The session hooks
			// are assigned in the same callback, right after StartGame is called.
			StartCoroutine(WaitAndCall(Mobile.SceneLoader.SlideTime, () =>
			{
				Debug.Log("Starting game");

				MobileClient.StartGame(startGameParams, () =>
				{
					Debug.Log("Going insession");

					// Runs once the client reports the session as live. It sets the flags,
					// notifies the bottom ad manager and closes the loader. It also calls Tickle
					// on the rewarded video manager when rewarded respawn is permitted.
					Mobile.MenuContainer.InSession = true;
					Mobile.MenuContainer.InGameOver = false;

					BottomAdManager.Instance.OnSessionStarts();

					Loading.Close();

					if (MobileClient.RewardedRespawnAllowed)
					{
						RewardedVideoAdManager.Instance.Tickle();
					}
				});

				MobileClient.OnGameOverEvent = OnGameOver;
				MobileClient.OnSessionEnds = HandleSessionEnded;
				MobileClient.OnError = OnSessionError;
			}));
		}

		private void OnGameOver(FungiStatsSampler statsSampler, int bestRank)
		{
			// A game-over that arrives after the session flag was cleared, such as after an error
			// or a session end, is dropped with a warning.
			if (!Mobile.MenuContainer.InSession)
			{
				Debug.LogWarning("OnGameOver when session is not active anymore");
				return;
			}
			Mobile.MenuContainer.InGameOver = true;
			GameOverMenu.Open(
				statsSampler,
				bestRank,
				MobileClient.RewardedRespawnAllowed,
				back: false,
				result: HandleGameOverMenuResult
			);
		}

		private void HandleGameOverMenuResult(GameOverMenu.GameoverMenuResult result)
		{

			switch (result.Result)
			{
				case GameOverMenu.GameoverMenuResult.ResultType.Back:
				{
					// No menu is opened here. The return to the main menu is left to
					// HandleSessionEnded, which StartGame wired to OnSessionEnds.
					MobileClient.LeaveSession();

					if (Mobile.Ads.AdManager.Instance.ShouldDisplayInterstitialAd(Mobile.Ads.AdManager.Interruptions.BackToMain))
					{
						Debug.Log("Displaying ad back to main");
						InsterstitialAdManager.Instance.Open(() =>
						{
						});
					}
					
					break;
				}
				case GameOverMenu.GameoverMenuResult.ResultType.RewardedRespawn:
				{
					// If the video is not rewarded, Cancel runs the action the game-over menu
					// attached to this result, which unlocks its buttons.
					void cb(bool rewarded)
					{
						Debug.Log("RewardedVideoAdManager callback rewarded: " + rewarded.ToString());

						if (rewarded)
						{
							DoRespawn(rewarded: true);
						}
						else
						{
							result.Cancel();
						}
					}

					RewardedVideoAdManager.Instance.Open(cb);

					break;
				}
				case GameOverMenu.GameoverMenuResult.ResultType.Respawn:
				{
					// A plain respawn may be preceded by an interstitial ad, and in that case the
					// respawn happens only in the ad's completion callback.
					if (Mobile.Ads.AdManager.Instance.ShouldDisplayInterstitialAd(Mobile.Ads.AdManager.Interruptions.Respawn))
					{
						void cb()
						{
							DoRespawn(rewarded: false);
						}

						InsterstitialAdManager.Instance.Open(cb);
					}
					else
					{
						DoRespawn(rewarded: false);
					}
					break;
				}
			}
		}

		private void HandleSessionEnded()
		{
			// InGameOver is read before it is cleared, so a session that ends from the game-over
			// screen opens the main menu with the back transition.
			var cachedInGameOver = Mobile.MenuContainer.InGameOver;

			Mobile.MenuContainer.InGameOver = false;
			Mobile.MenuContainer.InSession = false;

			BottomAdManager.Instance.OnSessionEnds();

			OpenMainMenu(back: cachedInGameOver);
		}

		private void OnSessionError(string errorMsg)
		{
			Debug.LogWarning("Session error: " + errorMsg);

			Mobile.MenuContainer.InGameOver = false;
			Mobile.MenuContainer.InSession = false;

			BottomAdManager.Instance.OnSessionEnds();

			OpenMainMenu(errorMsg: errorMsg);
		}

		private void DoRespawn(bool rewarded)
		{
			Mobile.MenuContainer.InGameOver = false;

			BottomAdManager.Instance.OnRespawn();

			// Slides the game-over menu out in the back direction before the client respawns the
			// player.
			Mobile.SceneLoader.CloseLastScene(forward: true, back: true);

			Debug.Log("DoRespawn");

			MobileClient.Respawn(rewarded: rewarded);
		}

		/// <summary>
		/// Waits d seconds of scaled time and then runs the callback. StartGame uses it to wait for
		/// SceneLoader.SlideTime.
		/// </summary>
		private IEnumerator WaitAndCall(float d, Action callback)
		{
			yield return new WaitForSeconds(d);
			callback.Invoke();
		}
	}
}
