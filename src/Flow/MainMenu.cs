/*
 * Runs the mobile main menu screen. The static Open call loads its scene, binds the new instance
 * to the menu container, shows an error or an invite in the hall-of-fame panel, and then stores
 * the caller's callback. The live instance is kept in the static Instance, which is set in Awake
 * and cleared on destroy or when the player leaves through Play or the hamburger button. The
 * navigatedAway flag and the scene-transition check let each instance report at most one result.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Flow {
    public class MainMenu : MonoBehaviour, IMenu {
        public bool HasTop => true;
        public bool HasBottomAd => Mobile.Ads.AdManager.AdsEnabled;
        public bool HasBackButton => false;
        public bool HasHamburgerButton => true;
        public string LocationText => string.Empty;
        public static MainMenu Instance { get; private set; }
        public static bool IsOpen => MainMenu.Instance != null;

        /// <summary>
        /// Playername is filled only for Play results.
        /// </summary>
        public class MainMenuResult { public enum ResultType { Play, Submenu, }; public ResultType Result; public string Playername; }
        private Action<MainMenuResult> callback;
        private string errorMsg;

        public InputField UsernameInputField;
        public Mobile.MobileHOF hof;
        public GameObject NoAdsGO;

        /// <summary>
        /// Stops a repeated click from invoking the callback twice. Awake resets it for each new
        /// instance.
        /// </summary>
        private bool navigatedAway;
        
        public void OnBackButtonClick() {
            // Do nothing
        }

        public void OnHamburgerButtonClick() {
            if (Mobile.SceneLoader.InTransition) { return; }
            if (navigatedAway) { return; }
            // Clearing Instance makes IsOpen false as soon as the player leaves, before the scene
            // is destroyed.
            MainMenu.Instance = null;
            navigatedAway = true;
            this.callback?.Invoke(new MainMenuResult { Result = MainMenuResult.ResultType.Submenu });
        }

        public void OnPlayButtonClick() {
            if (Mobile.SceneLoader.InTransition) { return; }
            if (navigatedAway) { return; }
            navigatedAway = true;
            // The name is read through Instance, so it must be taken before Instance is cleared.
            var playername = MainMenu.Instance.UsernameInputField.text;
            MainMenu.Instance = null;
            this.callback?.Invoke(new MainMenuResult() { Result = MainMenuResult.ResultType.Play, Playername = playername });
        }

        public void OnNoAdsButtonClick() {
            Application.OpenURL("https://game-site.example");
        }

        // Mobile hall of fame
        public void SetError(string msg) {
            this.hof.SetError(msg);
        }

        public void SetInvite() {
            this.hof.SetInvite();
        }

        private void Awake() {
            MainMenu.Instance = this;
            this.UsernameInputField.text = GameOptions.Native_GetLastUsedPlayername();

            this.NoAdsGO.SetActive(Mobile.Ads.AdManager.AdsEnabled ? false : false);
            navigatedAway = false;
        }

        private void OnDestroy() {
            MainMenu.Instance = null;
        }

        private void Update() {
            if (Input.GetKeyDown(KeyCode.Escape)) {
                // Escape quits the whole application from this screen.
                Application.Quit();
            }
        }

        public static void Open(bool back, string errorMessage, Action<MainMenuResult> result) {
            Mobile.SceneLoader.LoadScene("MobileMainMenu", !back, back, () => { Mobile.MenuContainer.BindMenu(MainMenu.Instance); }, (scene) => {
                // An error message takes precedence, so an invite is shown only when there is no
                // error.
                if (string.IsNullOrEmpty(errorMessage) == false) {
                    MainMenu.Instance.SetError(errorMessage);
                }
                else if (Mobile.InviteParams.HasInvite) {
                    MainMenu.Instance.SetInvite();
                }

                // The callback is stored only once the scene has loaded.
                MainMenu.Instance.callback = result;
            });
        }
    }
}
