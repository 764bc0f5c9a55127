/*
 * Shows short notifications in a balloon. NewNotification spawns an item from a prefab, queues it
 * and forces the oldest to die once the queue passes MaxItems. Each item reports its width through
 * AdjustBalloonWidth and its death through OnItemKill, which removes it from the queue and shrinks
 * the balloon to zero once the queue is empty. FlexBalloon animates the width and tells
 * MobileChatButton when the console becomes visible or hidden. A watcher coroutine also shrinks an
 * empty, open balloon every five seconds.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Mobile
{
    public class MobileConsole : MonoBehaviour
    {


        const int MaxItems = 4;
        /// <summary>
        /// Set in Awake and cleared in OnDestroy, so it points at the most recently awakened
        /// console.
        /// </summary>
        public static MobileConsole Instance;
        private RectTransform myRT;

        public RectTransform UIRT;
        public CanvasScaler Scaler;

        public RectTransform ConsoleRT;
        public GameObject ItemPrefab;
        public Transform ContainerTransform;
        public GameObject BalloonGO;
        public Image BalloonImg;
        public RectTransform BalloonRT;

        void Awake()
        {
            Instance = this;
            // Width starts at zero, so IsVisible is false until the first item arrives.
            BalloonRT.sizeDelta = new Vector2(0f, BalloonRT.sizeDelta.y);
            myRT = GetComponent<RectTransform>();
        }
        void Start()
        {
            StartCoroutine(WatcherHack());

        }


        void OnDestroy()
        {
            Instance = null;
        }

        public bool IsVisible { get { return BalloonRT.sizeDelta.x > 0f || items.Count > 0; } }

        Queue<MobileConsoleItem> items = new Queue<MobileConsoleItem>();
        public void NewNotification(Color color, string text, float lifespan = 5f)
        {

            var item = Instantiate(ItemPrefab, ContainerTransform).GetComponent<MobileConsoleItem>();
            item.Init(color, text, lifespan, AdjustBalloonWidth, () => OnItemKill(item));
            items.Enqueue(item);
            if (items.Count > MaxItems)
            {
                // Peek does not remove the item; ForceKill only sets a flag, and the item leaves
                // the queue when its own coroutine notices. The count can therefore exceed
                // MaxItems for a moment, and two notifications in the same frame mark the same
                // oldest item twice.
                items.Peek().ForceKill();
            }
        }
        public void Show()
        {
            transform.localScale = Vector3.one;
        }
        public void Hide()
        {
            transform.localScale = Vector3.zero;
        }


        public void OnAdVisibilityChanges(bool visible, float height)
        {
            // Screen pixels per UI unit: a 2400 pixel screen over a 1200 unit canvas gives 2, so a
            // 200 pixel ad lifts the console by 100 units.
            float ratio = Screen.height / UIRT.rect.height;
            ConsoleRT.anchoredPosition = new Vector2(ConsoleRT.anchoredPosition.x, visible ? height / ratio : 0f);
        }
        public void Reset()
        {
            // Iterating here is safe from the removals in OnItemKill, because ForceKill only sets
            // a flag and the queue is replaced later.
            foreach (var item in items)
            {
                item.ForceKill();
            }
            AdjustBalloonWidth(0f);
        }

        void OnItemKill(MobileConsoleItem item)
        {
            // A shorter-lived item can die before older ones, so the item that died leaves the
            // queue wherever it stands.
            items = new Queue<MobileConsoleItem>(items.Where(i => i != item));
            if (items.Count == 0)
            {
                AdjustBalloonWidth(0f);
            }
        }

        /// <summary>
        /// Each call stops any running animation and starts a new one from the current width, so
        /// the latest width request wins. With imm set, the duration is 0, the loop is skipped, and
        /// the width jumps to its target immediately.
        /// </summary>
        void AdjustBalloonWidth(float width, bool imm = false)
        {
            if (flexBalloonRoutine != null)
                StopCoroutine(flexBalloonRoutine);
            flexBalloonRoutine = StartCoroutine(FlexBalloon(width, imm ? 0f : 0.5f));
        }
        Coroutine flexBalloonRoutine = null;
        IEnumerator FlexBalloon(float targetWidth, float d = 0.5f)
        {
            var t = 0f;
            var startWidth = BalloonRT.sizeDelta.x;
            var height = BalloonRT.sizeDelta.y;

            // The visible signal goes out when a grow starts, but the hidden one only after a
            // shrink completes. A shrink interrupted by a new item never reports hidden.
            if (targetWidth > 0f)
                MobileChatButton.OnConsoleIsVisible(true);

            while (t < d)
            {
                t += Time.deltaTime;
                // t is advanced before use, so the first frame already moves. Mathf.SmoothStep
                // clamps t / d to 1, so overshooting on the last frame is harmless.
                BalloonRT.sizeDelta = new Vector2(Mathf.SmoothStep(startWidth, targetWidth, t / d), height);
                yield return null;
            }

            BalloonRT.sizeDelta = new Vector2(targetWidth, height);
            flexBalloonRoutine = null;

            if (targetWidth == 0f)
                MobileChatButton.OnConsoleIsVisible(false);
        }
        /// <summary>
        /// Every five seconds, starts a shrink if no items remain but the balloon still has width.
        /// </summary>
        IEnumerator WatcherHack()
        {
            while (true)
            {
                if (items.Count == 0 && BalloonRT.sizeDelta.x > 0f)
                {
                    if (flexBalloonRoutine != null)
                        StopCoroutine(flexBalloonRoutine);
                    flexBalloonRoutine = StartCoroutine(FlexBalloon(0f, 0.5f));
                }
                yield return new WaitForSeconds(5f);
            }
        }

        public void OnKeyboardAppears(bool appear, float height)
        {
        }
    }
}
