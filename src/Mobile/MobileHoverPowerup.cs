/*
 * Shows a floating label with the description of the hovered powerup. Attach creates it on the
 * canvas, subscribes to the wrapper's powerup-hover events and starts it hidden; OnDestroy
 * unsubscribes. A hover start records the powerup, places the label and shows it. A hover end or
 * Hide clears the powerup and hides the label. FixedUpdate reapplies the description and hides the
 * label once the powerup returns to its pool, while Update keeps it placed over the powerup.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Util;

namespace Mobile
{
    public class MobileHoverPowerup : MonoBehaviour
    {
        public TMP_Text DescriptionText;

        private GameSessionWrapper container;
        private bool isDestroyed = false;

        private RectTransform rectTransform;
        private RectTransform parentRectTransform;
        private Canvas parentCanvas;

        private Powerup hoveredPowerup;

        public static MobileHoverPowerup Attach(GameSessionWrapper container, Canvas canvas)
        {
            GameObject hoverGameObj = Instantiate(PrefabManager.Instance.MobileHoverPowerupPrefab, canvas.transform);
            MobileHoverPowerup instance = hoverGameObj.GetComponent<MobileHoverPowerup>();

            instance.Init(container, canvas);
            return instance;
        }

        private void Init(GameSessionWrapper container, Canvas canvas)
        {
            this.container = container;
            container.OnPowerupHoverStart += OnPowerupHoverStart;
            container.OnPowerupHoverEnd += OnPowerupHoverEnd;

            rectTransform = GetComponent<RectTransform>();
            parentRectTransform = canvas.GetComponent<RectTransform>();
            parentCanvas = canvas;

            GO.Deactivate(gameObject);
        }

        private void OnDestroy()
        {
            isDestroyed = true;
            if (container != null) {
                container.OnPowerupHoverStart -= OnPowerupHoverStart;
                container.OnPowerupHoverEnd -= OnPowerupHoverEnd;
            }            
        }

        public void Hide()
        {
            hoveredPowerup = null;
            UpdateLayout();
        }

        void OnPowerupHoverStart(Powerup pu)
        {
            hoveredPowerup = pu;
            UpdatePosition();
            UpdateLayout();
        }

        void OnPowerupHoverEnd(Powerup pu)
        {
            hoveredPowerup = null;
            UpdateLayout();
        }

        void UpdateLayout()
        {
            // A powerup that is returning to or already in its pool hides the label, even while
            // the reference is still held.
            if (hoveredPowerup != null && !hoveredPowerup.IsReturningToPoolOrInPool) {
                GO.Activate(gameObject);
                DescriptionText.text = hoveredPowerup.Description;
            }            
            else {
                GO.Deactivate(gameObject);
            }
        }

        void UpdatePosition()
        {
            // With no powerup, the label keeps its last position.
            if (hoveredPowerup != null)
                UIWorldPositioner.PositionElement(rectTransform, parentRectTransform, hoveredPowerup);
        }

        void FixedUpdate()
        {
            UpdateLayout();
        }

        void Update()
        {
            UpdatePosition();
        }
    }
}
