/*
 * Tracks which unit the pointer is over and turns hover changes into typed start and end events on
 * an event target, leaving per-frame pointer logic to subclasses through Detect. Units enter a
 * hit-test grid, sized like the unit manager's grid, when the fog reports them discovered. They
 * leave it when the unit manager is about to destroy them, and powerups are reshaped whenever
 * their state changes. Subclasses write hoveredUnit and then call HandledHoverChange, which
 * announces each change once.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public abstract partial class UnitInputDetection : IDiscoverer {
    public enum InputDetectionTypes {
        Desktop = 0,
        Touch = 1
    }

    public abstract InputDetectionTypes InputDetectionType { get; }

    protected IEventTarget target;
    protected UnitManager unitManager;

    protected Node draggedNode;

    protected BaseUnit prevHoveredUnit, hoveredUnit;
    protected bool prevEligableForDrag;

    public abstract void Detect(bool onButton, bool powerupIsPresent);

    /// <summary>
    /// Converts a pixel radius to world units, since the orthographic view spans orthographicSize *
    /// 2 world units over Screen.height pixels. With size 5 on a 1000 px screen that is 0.01 units
    /// per pixel, so the 125 px powerup radius becomes 1.25 units.
    /// </summary>
    protected float WorldFocusRadius(bool powerupIsPresent) {
        return (ViewportController.Instance.Camera.orthographicSize * 2) / Screen.height * (powerupIsPresent ? 125 : GameConstants.HoverUIFocusRadius);
    }

    /// <summary>
    /// The fog binding is what calls OnDiscover, so undiscovered units never enter uiGrid and
    /// cannot be found through it.
    /// </summary>
    protected UnitInputDetection(IEventTarget target, Fog fog, UnitManager unitManager) {
        this.target = target;
        this.unitManager = unitManager;

        var unitGrid = unitManager.Query.unitGrid;
        this.uiGrid = new SuperGrid2D.DynamicGrid2D<int, BaseUnit>(unitGrid.TopLeft, unitGrid.Width, unitGrid.Height, unitGrid.CellSize);

        fog.BindDiscoverer(this);
        unitManager.OnUnitWillDestroy += OnUnitDestroy;
    }

    public virtual void Destroy() {
        unitManager.OnUnitWillDestroy -= OnUnitDestroy;
    }

    public virtual void ForceHover(BaseUnit unit, Vector2 lastDragPos) {
        hoveredUnit = unit;
        HandledHoverChange();
    }

    private void OnUnitDestroy(BaseUnit unit) {
        uiGrid.Remove(unit.Key);
    }

    public void OnDiscover(BaseUnit unit) {
        uiGrid.Add(unit.Key, unit, GetGridShape(unit));
        if (unit.UnitType == BaseUnit.UnitTypes.Powerup) {
            (unit as Powerup).OnStateChange += OnPowerupChangedState;
        }
    }

    public void OnPowerupChangedState(Powerup powerup) {
        uiGrid.Update(powerup.Key, GetGridShape(powerup));
    }

    /// <summary>
    /// Hit shape for an axon: the segment between its endpoints, trimmed at each end by a quarter
    /// of its length but by at most 2 units. A length-4 axon keeps its middle 2 units, and a
    /// length-20 axon keeps 16.
    /// </summary>
    protected SuperGrid2D.IConvex2D GetAxonShape(Axon axon) {
        var dir = axon.To.Position - axon.From.Position;
        var magn = dir.magnitude;
        dir.Normalize();

        var offset = Vector2.ClampMagnitude(dir * 0.25f * magn, 2.0f);
        return new SuperGrid2D.Line(axon.From.Position + offset, axon.To.Position - offset);
    }

    protected SuperGrid2D.IConvex2D GetGridShape(BaseUnit unit) {
        if (unit.UnitType == BaseUnit.UnitTypes.Axon) return GetAxonShape(unit as Axon);
        return unit.GetSmallShape();
    }

    /// <summary>
    /// When the target owns the hovered unit and it can spawn, that unit gets the full focus
    /// radius. Every other non-axon unit gets a 0.5-unit circle.
    /// </summary>
    protected SuperGrid2D.IConvex2D GetNearMouseShape(BaseUnit unit, bool powerupIsPresent) {
        if (unit.UnitType == BaseUnit.UnitTypes.Axon) return GetAxonShape(unit as Axon);
        if (target.IsOwnedAndCanSpawn(unit) && unit == hoveredUnit) return new SuperGrid2D.Circle(unit.Position, WorldFocusRadius(powerupIsPresent));
        else return new SuperGrid2D.Circle(unit.Position, 0.5f);
    }

    /// <summary>
    /// A unit is draggable when it is owned and the pointer is inside the squared search range, or
    /// when a powerup button is shown and the pointer is on it.
    /// </summary>
    protected virtual bool EligableForDrag(BaseUnit unit, Vector2 pointerWorldPos, bool powerupIsPresent) {
        return (target.IsOwned(unit) && Util.Math.DistanceSquared(unit.Position, pointerWorldPos) < GameConstants.InputTargetUnitSearchRangeSquared) || (powerupIsPresent && OnPowerup(pointerWorldPos));
    }

    /// <summary>
    /// Clears the hover and closes the previous one, so the next detection re-announces whatever it
    /// finds.
    /// </summary>
    public virtual void ForceNewDetection() {
        hoveredUnit = null;

        if (prevHoveredUnit != null) {
            OnUnitChange(prevHoveredUnit, null);
        }
        prevHoveredUnit = null;
    }

    /// <summary>
    /// Returning early on equality keeps repeated frames over the same unit from resending events.
    /// </summary>
    protected void HandledHoverChange() {
        if (hoveredUnit != prevHoveredUnit) {
            OnUnitChange(prevHoveredUnit, hoveredUnit);
            prevHoveredUnit = hoveredUnit;
        }
    }

    /// <summary>
    /// The end event goes out before the start event, and either side may be null.
    /// </summary>
    protected void OnUnitChange(BaseUnit oldUnit, BaseUnit newUnit) {
        if (oldUnit != null) {
            SendHoverEnd(oldUnit);
        }
        if (newUnit != null) {
            SendHoverStart(newUnit);
        }
    }

    /// <summary>
    /// Unit types outside these four cases produce no event.
    /// </summary>
    protected void SendHoverEnd(BaseUnit u) {
        switch (u.UnitType) {
            case BaseUnit.UnitTypes.Axon:
                target.OnAxonHoverEnd(u as Axon);
                break;
            case BaseUnit.UnitTypes.Food:
                target.OnFoodHoverEnd(u as Food);
                break;
            case BaseUnit.UnitTypes.Powerup:
                target.OnPowerupHoverEnd(u as Powerup);
                break;
            case BaseUnit.UnitTypes.Node:
                target.OnNodeHoverEnd(u as Node);
                break;
        }
    }

    protected void SendHoverStart(BaseUnit u) {
        switch (u.UnitType) {
            case BaseUnit.UnitTypes.Axon:
                target.OnAxonHoverStart(u as Axon);
                break;
            case BaseUnit.UnitTypes.Food:
                target.OnFoodHoverStart(u as Food);
                break;
            case BaseUnit.UnitTypes.Powerup:
                target.OnPowerupHoverStart(u as Powerup);
                break;
            case BaseUnit.UnitTypes.Node:
                target.OnNodeHoverStart(u as Node);
                break;
        }
    }

    protected bool OnButton(bool onRegularButton, bool powerupIsPresent, Vector2 mouseWorldPos) {
        return onRegularButton || (powerupIsPresent && OnPowerup(mouseWorldPos));
    }

    /// <summary>
    /// The button sits above the hovered unit, so with no hovered unit there is nothing to hit. The
    /// hit area is a circle whose radius is the button's world size.
    /// </summary>
    protected bool OnPowerup(Vector2 mouseWorldPos) {
        if (hoveredUnit == null) return false;
        var scale = PowerupWorldScale();

        var pos = PowerupWorldPos(hoveredUnit.Position);
        return Util.Math.DistanceSquared(mouseWorldPos, pos) <= scale.x * scale.x;
    }

    public static Vector2 PowerupWorldPos(Vector2 unitPos) {
        return unitPos + ViewportController.Instance.ScreenDeltaToWorldDelta(new Vector2(0, GameConstants.HoverPowerupYOffset), GameConstants.ReferenceResolution);
    }

    public static Vector2 PowerupWorldScale() {
        // Only the y component of the converted square is kept, and it is used for both axes.
        float s = ViewportController.Instance.ScreenDeltaToWorldDelta(new Vector2(GameConstants.HoverPowerupPixelSize, GameConstants.HoverPowerupPixelSize), GameConstants.ReferenceResolution).y;
        return new Vector2(s, s);
    }
}
