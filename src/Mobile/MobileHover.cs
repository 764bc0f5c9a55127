/*
 * Shows a single hover panel over the player's own nodes, or over a spawn origin while a spawn is
 * in progress. Attach creates it on the canvas, subscribes to the session wrapper's node-hover and
 * spawn events and starts it hidden. OnDestroy unsubscribes and frees the static slot. Event
 * handlers record the target, then UpdateLayout picks which panels, texts and action buttons are
 * visible. UpdateLayout runs again every FixedUpdate, so energy and button state follow the game,
 * while Update keeps the panel placed over the target each frame. Button callbacks pass the
 * hovered node to the wrapper and record which button is being held.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Util;

namespace Mobile
{
    public partial class MobileHover : MonoBehaviour
    {
        // Attached refs
        public GameObject TopPanel, BottomPanel;
        public CanvasGroup CG;
        public Text PlayernameText, StatusText;
        public TMP_Text EnergyText;

        public GameObject UpgradeNoButtonContainer, BurstNoButtonContainer;
        public TMP_Text UpgradeNoButtonText, BurstNoButtonText;
        public BackgroundColorButton UpgradeButton, BurstButton, AnchorButton;

        private GameSessionWrapper container;
        private bool isDestroyed = false;

        private RectTransform rectTransform;
        private RectTransform parentRectTransform;
        private Canvas parentCanvas;

        /// <summary>
        /// Holds the one live panel: Attach throws while it is set, and OnDestroy clears it.
        /// </summary>
        private static MobileHover _instance;

        // Input
        private Node hoveredNode;
        /// <summary>
        /// Set while a spawn is in progress; in both UpdatePosition and UpdateLayout it takes
        /// priority over hoveredNode.
        /// </summary>
        private InputSpawnHandle spawn;
        /// <summary>
        /// Set at each hover start and read by ButtonsMayShow.
        /// </summary>
        private float hoverStartTime;
        private Coroutine hoverDelayRoutine;
        /// <summary>
        /// Set by the Hold callbacks and cleared by EndHold. UpdateLayout reads them to end a hold
        /// whose button is being hidden, so every start sent to the wrapper gets a matching end.
        /// </summary>
        private bool holdingUpgrade = false;
        private bool holdingBurst = false;
        private bool holdingAnchor = false;

        /// <summary>
        /// The running ActivateOnRelease, kept so a new activation can stop the previous one first.
        /// </summary>
        private Coroutine activateRoutine = null;

        public static MobileHover Attach(GameSessionWrapper container, Canvas canvas) {
            // Only one panel may exist at a time; a second Attach before the first is destroyed
            // throws.
            if (_instance != null) {
                throw new Exception("Only one MobileHover can exist at a time");
            }
            GameObject hoverGameObj = Instantiate(PrefabManager.Instance.MobileHoverPrefab, canvas.transform);
            MobileHover instance = hoverGameObj.GetComponent<MobileHover>();

            instance.Init(container, canvas);

            _instance = instance;

            return instance;
        }

        /// <summary>
        /// Tells whether a GameObject is one of the three action buttons. It returns false whenever
        /// no panel is attached.
        /// </summary>
        public static bool OnButtonPredicate(GameObject go) {
            return _instance != null && _instance._onButtonPredicate(go);
        }

        bool _onButtonPredicate(GameObject go) {
            return go == UpgradeButton.gameObject || go == BurstButton.gameObject || go == AnchorButton.gameObject;
        }

        private void Init(GameSessionWrapper container, Canvas canvas)
        {
            this.container = container;
            container.OnNodeHoverStart += onNodeHoverStart;
            container.OnNodeHoverEnd += onNodeHoverEnd;
            container.OnSpawnStart += onSpawnStart;
            container.OnSpawnEnd += onSpawnEnd;

            rectTransform = GetComponent<RectTransform>();
            parentRectTransform = canvas.GetComponent<RectTransform>();
            parentCanvas = canvas;

            // Hidden until a hover or spawn event arrives.
            GO.Deactivate(gameObject);
        }

        private void OnDestroy()
        {
            isDestroyed = true;
            // Freeing the slot lets Attach create a new panel later.
            _instance = null;

            if (container != null) {
                container.OnNodeHoverStart -= onNodeHoverStart;
                container.OnNodeHoverEnd -= onNodeHoverEnd;
                container.OnSpawnStart -= onSpawnStart;
                container.OnSpawnEnd -= onSpawnEnd;
            }
        }

        /// <summary>
        /// During a spawn the panel sits on spawn.Origin and shows only its energy.
        /// </summary>
        void onSpawnStart(InputSpawnHandle spawnHandle) {
            spawn = spawnHandle;
            UpdatePosition();
            UpdateLayout();
        }

        void onSpawnEnd(InputSpawnHandle spawnHandle) {
            spawn = null;
            UpdateLayout();
        }

        void onNodeHoverStart(Node node)
        {
            hoverStartTime = Time.time;
            hoveredNode = node;
            UpdatePosition();
            UpdateLayout();
        }

        /// <summary>
        /// Waits the double-tap time, then shows the node only if it has not gone back to its pool.
        /// </summary>
        IEnumerator HoverAfterDoubleTapDelay(Node node) {
            yield return new WaitForSeconds(GameConstants.DoubleTapTime);

            if (!node.IsReturningToPoolOrInPool) {
                hoveredNode = node;
                UpdatePosition();
                UpdateLayout();
            }

            hoverDelayRoutine = null;
        }

        void onNodeHoverEnd(Node node) {
            hoveredNode = null;
            UpdateLayout();
        }

        public void Hide() {
            hoveredNode = null;
            UpdateLayout();
        }

        public void OnBurstButtonClick()
        {
            container.OnBurstButtonClick(hoveredNode);
        }

        public void OnUpgradeButtonClick()
        {
            container.OnUpgradeButtonClick(hoveredNode);
        }

        public void OnUpgradeButtonHold()
        {
            holdingUpgrade = true;
            container.OnUpgradeHoverStart(hoveredNode);
        }

        public void OnUpgradeButtonEndHold()
        {
            holdingUpgrade = false;
            container.OnUpgradeHoverEnd(hoveredNode);
        }

        public void OnAnchorButtonClick()
        {
            container.OnAnchorButtonClick(hoveredNode);
        }

        public void OnBurstButtonHold()
        {
            holdingBurst = true;
            container.OnBurstHoverStart(hoveredNode);
        }

        public void OnBurstButtonEndHold() {
            holdingBurst = false;
            container.OnBurstHoverEnd(hoveredNode);
        }

        public void OnAnchorButtonHold()
        {
            holdingAnchor = true;
            container.OnAnchorHoverStart(hoveredNode);
        }

        public void OnAnchorButtonEndHold() {
            holdingAnchor = false;
            container.OnAnchorHoverEnd(hoveredNode);
        }

        /// <summary>
        /// True once more than 0.3 s has passed since the last hover start. For example, with a
        /// start at 10.0 it is false at 10.25 and true at 10.35.
        /// </summary>
        bool ButtonsMayShow
        {
            get { return (Time.time - hoverStartTime) > 0.3f; }
        }

        void UpdatePosition()
        {
            // We ensure this is run in update to ensure the box animation's positioning has finished
            if (spawn != null) {
                // The spawn origin wins over a hovered node.
                UIWorldPositioner.PositionElement(rectTransform, parentRectTransform, spawn.Origin);
            } else if (hoveredNode != null) {
                UIWorldPositioner.PositionElement(rectTransform, parentRectTransform, hoveredNode);
            }
        }

        /// <summary>
        /// Keeps the panel invisible for 0.1 s, then ramps alpha up over about 0.1 s of frames
        /// (about 6 at 60 fps). Alpha is set to exactly 1 at the end, because the last step can
        /// overshoot.
        /// </summary>
        IEnumerator FadeInQuick()
        {
            CG.alpha = 0f;

            float t = 0f;
            yield return new WaitForSeconds(0.1f);

            while (t < 0.1f)
            {
                yield return null;
                t += Time.deltaTime;
                CG.alpha = t / 0.1f;
            }

            CG.alpha = 1f;
        }

        IEnumerator ActivateOnRelease() {
            CG.alpha = 0f;
            // The panel stays invisible while any finger is on the screen, so it appears only
            // after release.
            yield return new WaitUntil(() => Input.touchCount == 0);

            // If the node was pooled while the finger was down, alpha stays at 0.
            if (hoveredNode != null && !hoveredNode.IsReturningToPoolOrInPool) {
                CG.alpha = 1f;
            }

            activateRoutine = null;

            // Relayout at once, in case state changed during the wait.
            UpdateLayout();
        }

        void UpdateLayout()
        {
            // Spawn mode hides every section except the energy text, which shows the origin's
            // energy.
            if (spawn != null) {
                // Hover spawnpoint
                GO.Deactivate(PlayernameText.gameObject);
                GO.Deactivate(StatusText.gameObject);
                GO.Deactivate(TopPanel);
                GO.Deactivate(BottomPanel);
                GO.Activate(gameObject);
                CG.alpha = 1f;
                EnergyText.text = spawn.Origin.Energy.ToString();
                prevHoveredKey = -1;
                return;
            }

            if (hoveredNode != null && !hoveredNode.IsReturningToPoolOrInPool) {
                // Activate
                if (GO.Activate(gameObject)) {
                    if (activateRoutine != null) {
                        StopCoroutine(activateRoutine);
                    }
                    activateRoutine = StartCoroutine(ActivateOnRelease());
                }

                GO.Activate(PlayernameText.gameObject);
                GO.Activate(TopPanel);
                GO.Activate(BottomPanel);

                // Anchors show no energy.
                GO.SetActive(EnergyText.gameObject, !hoveredNode.IsAnchor);

                // When GO.SetActive returns true while a burst is being held, the hold is ended so
                // the wrapper receives OnBurstHoverEnd.
                if (GO.SetActive(BurstButton.gameObject, hoveredNode.CanBurst && !hoveredNode.IsBursting)) {
                    if (holdingBurst) OnBurstButtonEndHold();
                }
                // While a burst runs, this container is shown and the burst button is hidden.
                GO.SetActive(BurstNoButtonContainer, hoveredNode.IsBursting);

                if (GO.SetActive(AnchorButton.gameObject, hoveredNode.CanAnchor && !hoveredNode.IsAnchor)) {
                    if (holdingAnchor) OnAnchorButtonEndHold();
                }

                PlayernameText.text = hoveredNode.Fungi.PlayerName;
                GO.SetActive(PlayernameText.gameObject, !hoveredNode.IsAnchor);

                // Status
                if (hoveredNode.IsLeeched) {
                    GO.Activate(StatusText.gameObject);
                    StatusText.text = "Leeched by " + hoveredNode.LeechedBy.UnitName;
                } else if (hoveredNode.IsLeeching) {
                    GO.Activate(StatusText.gameObject);
                    StatusText.text = "Leeching " + hoveredNode.LeechingFrom.UnitName;
                    EnergyText.text = hoveredNode.LeechingFrom.Energy.ToString();
                } else {
                    GO.Deactivate(StatusText.gameObject);
                    EnergyText.text = hoveredNode.IsFull ? "FULL" : hoveredNode.Energy.ToString();
                }

                // Upgrade
                if (hoveredNode.CanUpgradeRange)
                {
                    GO.Activate(UpgradeButton.gameObject);
                    GO.Deactivate(UpgradeNoButtonContainer);
                    // The cost goes into the caption; for example, a cost of 50 gives "UPGRADE
                    // (50)".
                    UpgradeButton.Caption = string.Format("UPGRADE ({0})", hoveredNode.RangeUpgradeCost);
                }
                else
                {
                    GO.Deactivate(UpgradeButton.gameObject);
                    // Hiding the button also ends any upgrade hold still in progress.
                    if (holdingUpgrade) OnUpgradeButtonEndHold();

                    // The fallback text shows only for plain nodes: "RANGE MAXED", or for example
                    // "UPGRADE AT 50" when the cost is 50.
                    if (!hoveredNode.IsAnchor && !hoveredNode.IsLeeched && !hoveredNode.IsLeeching)
                    {
                        GO.Activate(UpgradeNoButtonContainer);
                        GO.Deactivate(StatusText.gameObject);
                        UpgradeNoButtonText.text = hoveredNode.RangeIsMaxed ? "RANGE MAXED" : string.Format("UPGRADE AT {0}", hoveredNode.RangeUpgradeCost);
                    } 
                    else
                    {
                        GO.Deactivate(UpgradeNoButtonContainer);
                    }
                }

                return;
            }

            // Hide hover
            GO.Deactivate(gameObject);
            CG.alpha = 0;
            prevHoveredKey = -1;
        }

        void FixedUpdate()
        {
            // Relayout at the physics rate keeps energy, buttons and status current, and hides the
            // panel once its node is pooled.
            UpdateLayout();
        }

        void Update()
        {
            // Repositioning runs every rendered frame, so the panel follows its target smoothly.
            UpdatePosition();
        }

        private int prevHoveredKey = -1;
    }
}
