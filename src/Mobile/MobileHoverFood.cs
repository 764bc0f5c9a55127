/*
 * Shows a small floating label with the energy of the hovered food. Attach creates it on the
 * canvas, subscribes to the wrapper's food-hover events and starts it hidden; OnDestroy
 * unsubscribes. A hover start records the food, places the label and shows it. A hover end or Hide
 * clears the food, which hides the label. FixedUpdate refreshes the energy text and hides the
 * label once the food returns to its pool, while Update keeps it placed over the food.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Util;

namespace Mobile
{
    public class MobileHoverFood : MonoBehaviour
    {
        public TMP_Text EnergyText;

        private GameSessionWrapper container;
        private bool isDestroyed = false;

        private RectTransform rectTransform;
        private RectTransform parentRectTransform;
        private Canvas parentCanvas;

        private Food hoveredFood;

        /// <summary>
        /// Unlike MobileHover.Attach, this does not check for an existing instance.
        /// </summary>
        public static MobileHoverFood Attach(GameSessionWrapper container, Canvas canvas)
        {
            GameObject hoverGameObj = Instantiate(PrefabManager.Instance.MobileHoverFoodPrefab, canvas.transform);
            MobileHoverFood instance = hoverGameObj.GetComponent<MobileHoverFood>();

            instance.Init(container, canvas);
            return instance;
        }

        private void Init(GameSessionWrapper container, Canvas canvas)
        {
            this.container = container;
            container.OnFoodHoverStart += OnFoodHoverStart;
            container.OnFoodHoverEnd += OnFoodHoverEnd;

            rectTransform = GetComponent<RectTransform>();
            parentRectTransform = canvas.GetComponent<RectTransform>();
            parentCanvas = canvas;

            GO.Deactivate(gameObject);
        }

        private void OnDestroy()
        {
            isDestroyed = true;
            if (container != null) {
                container.OnFoodHoverStart -= OnFoodHoverStart;
                container.OnFoodHoverEnd -= OnFoodHoverEnd;
            }
        }

        public void Hide()
        {
            hoveredFood = null;
            UpdateLayout();
        }

        void OnFoodHoverStart(Food food)
        {
            hoveredFood = food;
            UpdatePosition();
            UpdateLayout();
        }

        void OnFoodHoverEnd(Food food)
        {
            hoveredFood = null;
            UpdateLayout();
        }

        void UpdateLayout()
        {
            // Food that is returning to or already in its pool hides the label, even while the
            // reference is still held.
            if (hoveredFood != null && !hoveredFood.IsReturningToPoolOrInPool)
            {
                GO.Activate(gameObject);
                EnergyText.text = hoveredFood.Energy.ToString();
            }
            else
            {
                GO.Deactivate(gameObject);
            }
        }

        void UpdatePosition()
        {
            // With no food, the label keeps its last position.
            if (hoveredFood != null)
                UIWorldPositioner.PositionElement(rectTransform, parentRectTransform, hoveredFood);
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
