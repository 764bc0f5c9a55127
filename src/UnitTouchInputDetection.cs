/*
 * Drives hover, tap, double-tap and node dragging from the first touch only, sending events to the
 * target. Touches that start on an on-screen button are excluded from unit handling. Detect runs
 * each frame: Began records the start position and selects a unit, Moved may start or continue a
 * node drag, and Ended or Canceled finishes the drag or records a tap. After a drop, with no
 * finger down, selection is retried at the drop point for up to 3 seconds, unless the touch
 * viewport controller is missing or scrolling. The constructor registers with that controller and
 * the TouchRouter, and Destroy unregisters from both.
 */
using UnityEngine;
using SuperGrid2D;

public partial class UnitTouchInputDetection : UnitInputDetection {
    private ViewportControllerTouch touchVpController;

    private float dragStartTime;

    /// <summary>
    /// Time and key of the last touch that ended on an owned node or axon. The node pair drives
    /// double-tap detection.
    /// </summary>
    private float lastOwnedAxonTouchEndTime;
    private int lastOwnedAxonTouchEndKey;

    private float lastOwnedNodeTouchEndTime;
    private int lastOwnedNodeTouchEndKey;

    /// <summary>
    /// Set when a touch began on a button or onButton was reported. It blocks Moved and Ended
    /// handling until the next Began recomputes it.
    /// </summary>
    private bool wasOnButton;

    /// <summary>
    /// A pending reselect after a drag ends, with its start time for the 3 s timeout.
    /// </summary>
    private bool shouldCheckNewUnitSelect;
    private float shouldCheckNewUnitSelectTime;

    private float lastTouchEndTime;

    public bool IsDragging { get; private set; }

    public bool IsActing { get; private set; }

    public bool ShouldRespond => touchVpController != null && !touchVpController.IsScrolling;

    public override InputDetectionTypes InputDetectionType => InputDetectionTypes.Touch;

    public UnitTouchInputDetection(IEventTarget target, Fog fog, UnitManager unitManager) : base(target, fog, unitManager) {
        this.touchVpController = ViewportController.Instance as ViewportControllerTouch;
        if (touchVpController != null) touchVpController.RegisterTouchInputDetection(this);

        if (TouchRouter.Instance != null) TouchRouter.Instance.RegisterTouchInputDetection(this);
        else Debug.LogWarning("No TouchRouter present!");
    }

    public override void Destroy() {
        base.Destroy();
        if (touchVpController != null) touchVpController.UnregisterTouchInputDetection();
        if (TouchRouter.Instance != null) TouchRouter.Instance.UnregisterTouchInputDetection();
    }

    public override void ForceHover(BaseUnit unit, Vector2 lastDragPos) {
        base.ForceHover(unit, lastDragPos);
        // Kept so that a later pending reselect runs at this position.
        this.lastDragEndPos = lastDragPos;
    }

    /// <summary>
    /// The range here is the focus radius squared through UintPow, and the caller measures it from
    /// where the touch began. A null unit is never draggable.
    /// </summary>
    protected override bool EligableForDrag(BaseUnit unit, Vector2 beginTochWorldpos, bool powerupIsPresent) {
        if (unit == null) return false;

        var dist = Util.Math.DistanceSquared(unit.Position, beginTochWorldpos);
        return (target.IsOwned(unit) && dist < Util.Math.UintPow(WorldFocusRadius(powerupIsPresent), 2)) || (powerupIsPresent && OnPowerup(beginTochWorldpos));
    }

    private float IsActingTresholdSquared => 11.902498f;
    private float StartDraggingTresholdSquared => 0.74390614f;

    public override void Detect(bool onButton, bool powerupIsPresent) {
        // With no finger down, only the pending reselect runs. IsActing follows Select's result
        // while a reselect is pending and is false otherwise.
        if (Input.touchCount == 0) {
            if (!ShouldRespond) {
                shouldCheckNewUnitSelect = false;
            }
            if (shouldCheckNewUnitSelect) {
                IsActing = Select(lastDragEndPos, powerupIsPresent);
                if (IsActing) {
                    HandledHoverChange();
                    shouldCheckNewUnitSelect = false;
                } else if (Time.time - shouldCheckNewUnitSelectTime > 3f) {
                    shouldCheckNewUnitSelect = false;
                }
            } else {
                IsActing = false;
            }
            return;
        }

        // Touch

        shouldCheckNewUnitSelect = false;

        var touch = Input.GetTouch(0);
        Vector2 touchPos = ViewportController.Instance.Camera.ScreenToWorldPoint(touch.position);
        // A touch over a button claims the frame and marks wasOnButton, so later phases of this
        // touch are ignored.
        if (onButton) {
            shouldCheckNewUnitSelect = false;
            wasOnButton = true;
            IsActing = true;
            return;
        }

        switch (touch.phase) {
            case TouchPhase.Began:
                // Select updates hoveredUnit without sending events, so the hover start is
                // announced by HandledHoverChange on a later Moved or Ended phase.
                this.beginTouchWorldPos = touchPos;
                IsActing = Select(touchPos, powerupIsPresent);

                this.wasOnButton = Mobile.MobileClient.OnButton(touch.position);
                break;
            case TouchPhase.Moved:
                if (wasOnButton) break;
                // Moves within DoubleTapTime of the previous touch end are ignored, so the second
                // tap of a double tap does not start a drag.
                if (Time.time - lastTouchEndTime <= GameConstants.DoubleTapTime) break;
                if (hoveredUnit != null && hoveredUnit.UnitType == BaseUnit.UnitTypes.Node) {
                    // A drag starts once the finger is beyond the threshold from the node's
                    // centre, with eligibility judged from the touch start. The last argument
                    // tells whether the drag began on the powerup button.
                    if (!IsDragging && Util.Math.DistanceSquared(hoveredUnit.Position, touchPos) > StartDraggingTresholdSquared && EligableForDrag(hoveredUnit, beginTouchWorldPos, powerupIsPresent)) {
                        IsDragging = true;
                        IsActing = true;

                        draggedNode = hoveredUnit as Node;
                        dragStartTime = Time.realtimeSinceStartup;
                        HandledHoverChange();
                        target.OnNodeDragStart(draggedNode, touchPos, powerupIsPresent && OnPowerup(touchPos));
                    } else if (IsDragging) {
                        target.OnNodeDrag(draggedNode, touchPos);
                    }
                }
                HandledHoverChange();
                break;
            case TouchPhase.Canceled:
            case TouchPhase.Ended:
                if (!wasOnButton) {
                    if (IsDragging) {
                        IsDragging = false;
                        // A drag the system canceled, or one shorter than 0.08 s, is reported as
                        // not deliberate through the last argument.
                        target.OnNodeDragEnd(draggedNode, touchPos, touch.phase == TouchPhase.Ended && Time.realtimeSinceStartup - dragStartTime > 0.08f);
                        // The finger is up after a drop, so the no-touch branch retries selection
                        // at the drop point.
                        shouldCheckNewUnitSelect = true;
                        shouldCheckNewUnitSelectTime = Time.time;
                        this.lastDragEndPos = touchPos;
                    } else if (hoveredUnit != null && target.IsOwned(hoveredUnit)) {
                        if (hoveredUnit.UnitType == BaseUnit.UnitTypes.Node) {
                            // A second end on the same owned node within DoubleTapTime is sent as
                            // a right mouse up. Ends at 1.0 s and 1.2 s on key 7 fire it when
                            // DoubleTapTime exceeds 0.2 s.
                            if (Time.time - lastOwnedNodeTouchEndTime < GameConstants.DoubleTapTime && hoveredUnit.Key == lastOwnedNodeTouchEndKey) target.OnNodeRightMouseUp(hoveredUnit as Node);
                            lastOwnedNodeTouchEndTime = Time.time;
                            lastOwnedNodeTouchEndKey = hoveredUnit.Key;
                        } else if (hoveredUnit.UnitType == BaseUnit.UnitTypes.Axon) {
                            lastOwnedAxonTouchEndTime = Time.time;
                            lastOwnedAxonTouchEndKey = hoveredUnit.Key;
                        }

                    }
                    HandledHoverChange();
                }
                // This is recorded even for button touches, so the next move is still gated by the
                // double-tap window.
                lastTouchEndTime = Time.time;
                break;
        }
    }

    /// <summary>
    /// Keeps the current hover when a powerup is present and the touch is on its button. Otherwise
    /// it picks the visible non-axon unit in the focus circle with the nearest small shape, passes
    /// it through UnitForwarder and stores the result. It returns true only when the target owns
    /// that unit and it can spawn.
    /// </summary>
    private bool Select(Vector2 touchWorldPos, bool powerupIsPresent) {
        if (hoveredUnit != null & powerupIsPresent && OnPowerup(touchWorldPos)) return true;

        float minDist = float.PositiveInfinity;
        BaseUnit newHoveredUnit = null;

        var close = uiGrid.Contact(new Circle(touchWorldPos, WorldFocusRadius(powerupIsPresent)));
        foreach (var unit in close) {
            if (!unit.SharedRenderer.Visible) continue;
            float dist = unit.GetSmallShape().DistanceSquared(touchWorldPos);
            if (unit.UnitType != BaseUnit.UnitTypes.Axon && dist < minDist) {
                minDist = dist;
                newHoveredUnit = unit;
            }
        }

        var forwarded = UnitForwarder.Forward(newHoveredUnit);
        if (forwarded == null) {
            hoveredUnit = null;
            return false;
        }

        hoveredUnit = forwarded;
        return target.IsOwnedAndCanSpawn(forwarded);
    }

    /// <summary>
    /// Runs the same grid query with the non-powerup radius, but keeps the nearest visible axon the
    /// target owns, or null.
    /// </summary>
    private BaseUnit ClosestOwnedAxon(Vector2 touchWorldPos) {
        float minDist = float.PositiveInfinity;
        BaseUnit closestAxon = null;

        var close = uiGrid.Contact(new Circle(touchWorldPos, WorldFocusRadius(false)));
        foreach (var unit in close) {
            if (!unit.SharedRenderer.Visible) continue;
            
            float dist = unit.GetSmallShape().DistanceSquared(touchWorldPos);
            if (unit.UnitType == BaseUnit.UnitTypes.Axon && dist < minDist && target.IsOwned(unit)) {
                minDist = dist;
                closestAxon = unit;
            }
        }

        return closestAxon;
    }
}
