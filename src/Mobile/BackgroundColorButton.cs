/*
 * A Button whose background Image follows the Theme: gray at rest, the core color while pressed,
 * and a 0.1 second fade from core back to gray after a click. It registers with Theme in Awake and
 * unregisters in OnDestroy. OnColorUpdate, its IThemeElement member, puts the gray back. Pointer
 * down fires OnHold and pointer exit fires OnEndHold. Caption reads and writes the first TMP_Text
 * found among the children.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Mobile
{
    [RequireComponent(typeof(Image))]
    public class BackgroundColorButton : Button, IThemeElement
    {
        [System.Serializable]
        public class ButtonHoldEvent : UnityEngine.Events.UnityEvent { }
        [SerializeField]
        public ButtonHoldEvent OnHold = new ButtonHoldEvent();

        [SerializeField]
        public ButtonHoldEvent OnEndHold = new ButtonHoldEvent();

        /// <summary>
        /// Every color change writes to this image, so it must be assigned before OnEnable, which
        /// runs ahead of Start.
        /// </summary>
        public Image bgImage;

        /// <summary>
        /// Found once in Awake; Caption reads and writes through it, so a child TMP_Text must exist
        /// when Caption is used.
        /// </summary>
        TMP_Text text;
        /// <summary>
        /// Holds the running click fade so a new click can stop it; DoColor sets it back to null
        /// when it finishes.
        /// </summary>
        Coroutine colorRoutine = null;

        protected override void Awake()
        {
            base.Awake();

            text = GetComponentInChildren<TMP_Text>();
            Theme.RegisterThemeElement(this);
        }
        protected override void Start()
        {
            base.Start();
            bgImage.color = Theme.ButtonGrayColor;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Theme.UnRegisterThemeElement(this);
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            // The base press handling runs even when the button is not interactable; only the core
            // color and OnHold are skipped then.
            if (!interactable) return;
            bgImage.color = Theme.CoreColor;

            OnHold.Invoke();
        }
        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            // There is no pointer-up override. A release inside the button gets back to gray
            // through the click fade, while leaving the button resets it here at once and fires
            // OnEndHold, whether or not a press started.
            bgImage.color = Theme.ButtonGrayColor;
            OnEndHold.Invoke();
        }
        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
        }
        public override void OnPointerClick(PointerEventData eventData)
        {
            // A second click restarts the flash instead of letting two coroutines fight over the
            // color; a non-interactable button does not flash, as on pointer down.
            if (interactable)
            {
                if (colorRoutine != null)
                    StopCoroutine(colorRoutine);
                colorRoutine = StartCoroutine(DoColor());
            }
            base.OnPointerClick(eventData);
        }
        protected override void OnEnable()
        {
            base.OnEnable();
            bgImage.color = Theme.ButtonGrayColor;
        }
        /// <summary>
        /// Fades from the core color to gray over 0.1 seconds of scaled frame time.
        /// </summary>
        IEnumerator DoColor()
        {
            var t = 0f;
            while (t < 0.1f)
            {
                // t / 0.1 runs from 0 toward 1; for example, after 0.05 seconds the color is
                // halfway between core and gray.
                bgImage.color = Color.Lerp(Theme.CoreColor, Theme.ButtonGrayColor, t / 0.1f);
                t += Time.deltaTime;
                yield return null;
            }
            // The last loop step stops with t / 0.1 below 1, so the color is set to exact gray
            // here.
            bgImage.color = Theme.ButtonGrayColor;
            colorRoutine = null;
        }
        public void OnColorUpdate()
        {
            bgImage.color = Theme.ButtonGrayColor;
        }

        public string Caption
        {
            get { return text.text; }
            set { text.text = value; }
        }
    }
}
