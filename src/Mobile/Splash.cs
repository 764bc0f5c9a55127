/*
 * Fades a canvas group in, holds it, then fades it out while the "Mobile" scene loads in the
 * background. It switches to that scene only once both the fade and the load are done. Ad
 * initialisation starts alongside the splash.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

namespace Mobile {

    public class Splash : MonoBehaviour {

        private const float InDuration = 1f;
        private const float StayDuration = 1f;
        private const float OutDuration = 1f;

        public CanvasGroup canvasGroup;

        private void Awake() {
            // Starting fully transparent keeps the splash from flashing before the fade-in begins.
            canvasGroup.alpha = 0f;
        }

        private void Start() {
            StartCoroutine(DoSplash());
            Mobile.Ads.AdManager.Instance.InitializeAds();
        }

        private IEnumerator DoSplash() {
            AsyncOperation asyncLoad = SceneManager.LoadSceneAsync("Mobile", LoadSceneMode.Single);
            // Holding activation lets the fades finish before the scene replaces this one.
            asyncLoad.allowSceneActivation = false;

            float t = 0f;
            while (t < InDuration) {
                t += Time.deltaTime;
                canvasGroup.alpha = t / InDuration;
                yield return null;
            }
            // The last step can overshoot, e.g. t=1.02, so alpha is pinned to exactly 1.
            canvasGroup.alpha = 1f;

            yield return new WaitForSeconds(StayDuration);

            t = 0f;
            while (t < OutDuration) {
                t += Time.deltaTime;
                canvasGroup.alpha = 1f - t / OutDuration;
                yield return null;
            }
            canvasGroup.alpha = 0f;

            // With activation held, Unity stops progress at 0.9, so reaching it means loading is
            // done.
            while (asyncLoad.progress < 0.9f) {
                yield return null;
            }

            asyncLoad.allowSceneActivation = true;
        }
    }
}
