/*
 * Shows a floating label for nodes reported by the wrapper's other-node hover events, with name,
 * energy and leech status. Attach creates it on the canvas, subscribes to those events and starts
 * it hidden; OnDestroy unsubscribes. A hover start records the node and places the label; a hover
 * end or Hide clears it. FixedUpdate rebuilds the texts, so leech changes and energy show up, and
 * Update keeps the label placed over the node.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Util;

namespace Mobile
{
    public class MobileHoverOther : MonoBehaviour
    {
        public Text PlayernameText, StatusText;
        public TMP_Text EnergyText;

        private GameSessionWrapper container;
        private bool isDestroyed = false;

        private RectTransform rectTransform;
        private RectTransform parentRectTransform;
        private Canvas parentCanvas;

        private Node hoveredNode;

        public static MobileHoverOther Attach(GameSessionWrapper container, Canvas canvas)
        {
            GameObject hoverGameObj = Instantiate(PrefabManager.Instance.MobileHoverOtherPrefab, canvas.transform);
            MobileHoverOther instance = hoverGameObj.GetComponent<MobileHoverOther>();

            instance.Init(container, canvas);
            return instance;
        }

        private void Init(GameSessionWrapper container, Canvas canvas)
        {
            this.container = container;
            container.OnOtherNodeHoverStart += onNodeHoverStart;
            container.OnOtherNodeHoverEnd += onNodeHoverEnd;

            rectTransform = GetComponent<RectTransform>();
            parentRectTransform = canvas.GetComponent<RectTransform>();
            parentCanvas = canvas;

            GO.Deactivate(gameObject);
        }

        private void OnDestroy()
        {
            isDestroyed = true;
            if (container != null) {
                container.OnOtherNodeHoverStart -= onNodeHoverStart;
                container.OnOtherNodeHoverEnd -= onNodeHoverEnd;
            }
        }

        void onNodeHoverStart(Node node)
        {
            hoveredNode = node;
            UpdatePosition();
            UpdateLayout();
        }

        void onNodeHoverEnd(Node node)
        {
            hoveredNode = null;
            UpdateLayout();
        }

        public void Hide()
        {
            hoveredNode = null;
            UpdateLayout();
        }

        void UpdatePosition()
        {
            if (hoveredNode != null)
                UIWorldPositioner.PositionElement(rectTransform, parentRectTransform, hoveredNode);
        }

        void UpdateLayout()
        {
            // Anchors, and nodes returning to or in their pool, get no label.
            if (hoveredNode != null && !hoveredNode.IsReturningToPoolOrInPool && !hoveredNode.IsAnchor)
            {
                // When the hovered node is leeching, the label is about the node it drains. For
                // example, if A leeches B, the name and energy are B's and the status reads
                // "Leeched by A".
                if (hoveredNode.IsLeeching)
                {
                    GO.Activate(StatusText.gameObject);
                    PlayernameText.text = hoveredNode.LeechingFrom.UnitName;
                    StatusText.text = "Leeched by " + hoveredNode.UnitName;
                    EnergyText.text = hoveredNode.LeechingFrom.Energy.ToString();
                }
                else
                {
                    PlayernameText.text = hoveredNode.UnitName;
                    EnergyText.text = hoveredNode.Energy.ToString();

                    // When not leeching, the label shows the node's own name and energy, plus a
                    // status line only if another node is leeching it.
                    if (hoveredNode.IsLeeched)
                    {
                        GO.Activate(StatusText.gameObject);
                        StatusText.text = "Leeched by " + hoveredNode.LeechedBy.UnitName;
                    }
                    else
                    {
                        GO.Deactivate(StatusText.gameObject);
                    }
                }

                // Texts are set before activation, so the label never shows stale text when it
                // appears.
                GO.Activate(gameObject);
                return;
            }

            // Hide hover
            GO.Deactivate(gameObject);
        }

        void FixedUpdate()
        {
            UpdateLayout();
        }

        /// <summary>
        /// Placement follows the node every rendered frame, while the texts change only at the
        /// FixedUpdate rate.
        /// </summary>
        void Update()
        {
            UpdatePosition();
        }
    }
}
