/*
 * Shows one notification row. Init sets the dot color and text, fades the CanvasGroup in,
 * schedules the row's death and reports its laid-out width once. Death comes when ForceKill sets
 * the flag, or when the lifespan has passed in real time while the chat input is closed. The
 * owner's onKill runs first, and then the row fades out and destroys itself.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Mobile
{
    public class MobileConsoleItem : MonoBehaviour
    {

        public Text Text;
        public Image Dot;
        public CanvasGroup CG;

        public RectTransform RT;
        System.Action onKill;

        public void Init(Color color, string text, float lifespan, System.Action<float, bool> widthCallback, System.Action onKill)
        {
            this.onKill = onKill;
            Dot.color = color;
            Text.text = text;
            StartCoroutine(Fade(1f));
            StartCoroutine(DestroyAfter(lifespan));
            StartCoroutine(DetermineWidth(widthCallback));
        }

        bool killForced = false;
        public void ForceKill()
        {
            killForced = true;
        }

        IEnumerator Fade(float target, float d = 0.5f, System.Action callback = null)
        {
            var t = 0f;
            var start = CG.alpha;
            while (t < d)
            {
                t += Time.deltaTime;
                CG.alpha = Mathf.Lerp(start, target, t / d);
                yield return null;
            }
            CG.alpha = target;
            if (callback != null) callback();
        }
        IEnumerator DestroyAfter(float t)
        {
            var startTime = Time.realtimeSinceStartup;
            // Real time ignores Time.timeScale. While the chat input is open, a row outlives its
            // lifespan and only a forced kill removes it.
            yield return new WaitUntil(() => killForced || (!MobileChatInput.IsOpen && Time.realtimeSinceStartup - startTime > t));
            onKill();
            StartCoroutine(Fade(0f, 0.5f, () => { Destroy(gameObject); }));
        }
        IEnumerator DetermineWidth(System.Action<float, bool> callback)
        {
            // Waiting until the end of the frame lets layout size the RectTransform before its
            // width is read.
            yield return new WaitForEndOfFrame();
            callback(RT.rect.width, false);
        }

        /// <summary>
        /// Reports zero once a kill is forced, even while the row is still fading out.
        /// </summary>
        public float Width { get { return killForced ? 0f : RT.rect.width; } }
    }
}
