/*
 * Turns mouse input into hover, drag and click events sent to the event target. Each call to
 * Detect converts the cursor to world space and finds the nearest visible unit within the focus
 * circle. It then decides whether the hovered unit changes when several units are near, reports
 * changes in drag eligibility, and finally runs ProcessMouse. ProcessMouse reads the button states
 * and starts, continues or ends a node drag with the left button, and forwards presses on the
 * hovered node or axon. The hovered unit, dragged node and previous cursor position carry over
 * between calls.
 */
using UnityEngine;

public class UnitMouseInputDetection : UnitInputDetection
{
	private bool mouseMoved;
	private bool mouseConsideredStill;
	/// <summary>
	/// Time of the last Detect call in which the closest unit equalled the hovered unit; the delay
	/// before switching hover is measured from it.
	/// </summary>
	private float ambiTimer;
	/// <summary>
	/// Captured on left press, because the drag itself only starts on a later frame with the button
	/// held and the cursor moving.
	/// </summary>
	private bool wasEligableForDragOnMouseDown;
	/// <summary>
	/// Viewport scroll at the right press, so a right release after panning is not treated as a
	/// click.
	/// </summary>
	private Vector2 mouseWorldPos, prevMouseWorldPos, scrollOnMouseDown;

	public override UnitInputDetection.InputDetectionTypes InputDetectionType
	{
		get
		{
			return UnitInputDetection.InputDetectionTypes.Desktop;
		}
	}

	public UnitMouseInputDetection(IEventTarget target, Fog fog, UnitManager unitManager) : base(target, fog, unitManager)
	{
	}

	private void ProcessMouse(bool powerupIsPresent)
	{
		// A node going back to its pool still gets a drag-end event before the reference is
		// dropped.
		if (this.draggedNode != null && this.draggedNode.IsReturningToPoolOrInPool)
		{
			this.OnDragEnd(this.draggedNode);
			this.draggedNode = null;
		}
		if (Input.GetMouseButtonDown(0))
		{
			this.wasEligableForDragOnMouseDown = this.EligableForDrag(this.hoveredUnit, this.mouseWorldPos, powerupIsPresent);
			this.OnLeftMouseDown();
		}
		else if (Input.GetMouseButtonUp(0))
		{
			if (this.draggedNode != null)
			{
				this.OnDragEnd(this.draggedNode);
				this.draggedNode = null;
			}
			this.OnLeftMouseUp();
		}
		else if (Input.GetMouseButton(0) && this.mouseMoved)
		{
			// draggedNode is set tentatively and cleared again if the node is not owned and able
			// to spawn, or was not eligible at press time.
			if (this.draggedNode == null && this.hoveredUnit != null && this.hoveredUnit.UnitType == BaseUnit.UnitTypes.Node)
			{
				this.draggedNode = (this.hoveredUnit as Node);
				if (this.target.IsOwnedAndCanSpawn(this.draggedNode) && this.wasEligableForDragOnMouseDown)
				{
					this.OnDragStart(this.draggedNode, powerupIsPresent && this.OnPowerup(this.mouseWorldPos));
				}
				else
				{
					this.draggedNode = null;
				}
			}
			if (this.draggedNode != null)
			{
				this.OnDrag(this.draggedNode);
			}
		}
		if (Input.GetMouseButtonDown(1))
		{
			this.scrollOnMouseDown = ViewportController.Instance.Scroll;
			this.OnRightMouseDown();
			// Returning here means a right release is never checked in the same frame as the
			// press.
			return;
		}
		// The scroll must have moved less than 0.5 units: a shift of (0.3, 0.4) gives 0.25, which
		// is not below the limit, so no click fires.
		if (Input.GetMouseButtonUp(1) && (ViewportController.Instance.Scroll - this.scrollOnMouseDown).sqrMagnitude < 0.25f)
		{
			this.OnRightMouseUp();
		}
	}

	public override void Detect(bool onButton, bool powerupIsPresent)
	{
		this.mouseWorldPos = ViewportController.Instance.Camera.ScreenToWorldPoint(Input.mousePosition);
		this.mouseMoved = ((this.mouseWorldPos - this.prevMouseWorldPos).sqrMagnitude > 0f);
		this.prevMouseWorldPos = this.mouseWorldPos;
		if (this.hoveredUnit != null && this.hoveredUnit.IsReturningToPoolOrInPool)
		{
			this.hoveredUnit = null;
		}
		int nearCount = 0;
		float closestDistance = float.PositiveInfinity;
		BaseUnit closestUnit = null;
		foreach (BaseUnit unit in this.uiGrid.ContactWhich(new SuperGrid2D.Circle(this.mouseWorldPos, this.WorldFocusRadius(powerupIsPresent)), (BaseUnit u) => !u.IsReturningToPoolOrInPool && u.SharedRenderer.Visible))
		{
			if (unit.UnitType != BaseUnit.UnitTypes.Powerup || (unit as Powerup).State == Powerup.PowerupState.Free)
			{
				if (unit.SharedRenderer.Visible)
				{
					SuperGrid2D.IConvex2D nearMouseShape = this.GetNearMouseShape(unit, powerupIsPresent);
					// Only units whose near-mouse shape lies within 0.5 world units (squared 0.25)
					// are counted; the nearest is then ranked by its small shape.
					if (nearMouseShape.DistanceSquared(this.mouseWorldPos) < 0.25f)
					{
						nearCount++;
						float distance = unit.GetSmallShape().DistanceSquared(this.mouseWorldPos);
						if (distance < closestDistance)
						{
							closestDistance = distance;
							closestUnit = unit;
						}
					}
				}
			}
		}
		closestUnit = UnitForwarder.Forward(closestUnit);
		if (closestUnit == this.hoveredUnit)
		{
			// While the closest unit matches the hover, the timer keeps resetting, so the delay
			// starts from the last frame in which they agreed.
			this.ambiTimer = Time.time;
		}
		// With at most one candidate, hover follows immediately. With several, it switches only
		// when OnButton is false and the closest unit has differed for at least AmbigiousSeconds.
		if (nearCount <= 1 || (!this.OnButton(onButton, powerupIsPresent, this.mouseWorldPos) && Time.time - this.ambiTimer >= GameOptions.AmbigiousSeconds))
		{
			this.hoveredUnit = closestUnit;
		}
		this.HandleEligableDragChange(this.EligableForDrag(this.hoveredUnit, this.mouseWorldPos, powerupIsPresent));
		this.HandledHoverChange();
		this.ProcessMouse(powerupIsPresent);
	}

	protected void HandleEligableDragChange(bool eligableForDrag)
	{
		// The target is notified only on a transition, not on every frame.
		if (eligableForDrag != this.prevEligableForDrag)
		{
			this.prevEligableForDrag = eligableForDrag;
			this.target.OnEligableForDragChange(eligableForDrag);
		}
	}

	private void OnDragStart(Node n, bool powerup)
	{
		this.target.OnNodeDragStart(n, this.mouseWorldPos, powerup);
	}

	private void OnDragEnd(Node n)
	{
		this.target.OnNodeDragEnd(n, this.mouseWorldPos, true);
	}

	private void OnDrag(Node n)
	{
		this.target.OnNodeDrag(n, this.mouseWorldPos);
	}

	private void OnLeftMouseDown()
	{
		if (this.hoveredUnit == null)
		{
			return;
		}
		switch (this.hoveredUnit.UnitType)
		{
		case BaseUnit.UnitTypes.Node:
			this.target.OnNodeLeftMouseDown(this.hoveredUnit as Node);
			return;
		case BaseUnit.UnitTypes.Axon:
			this.target.OnAxonClick(this.hoveredUnit as Axon);
			return;
		default:
			return;
		}
	}

	private void OnLeftMouseUp()
	{
		if (this.hoveredUnit == null)
		{
			return;
		}
		if (this.hoveredUnit.UnitType == BaseUnit.UnitTypes.Node)
		{
			this.target.OnNodeLeftMouseUp(this.hoveredUnit as Node);
		}
	}

	private void OnRightMouseDown()
	{
		if (this.hoveredUnit == null)
		{
			return;
		}
		if (this.hoveredUnit.UnitType == BaseUnit.UnitTypes.Node)
		{
			this.target.OnNodeRightMouseDown(this.hoveredUnit as Node);
		}
	}

	private void OnRightMouseUp()
	{
		if (this.hoveredUnit == null)
		{
			return;
		}
		switch (this.hoveredUnit.UnitType)
		{
		case BaseUnit.UnitTypes.Node:
			this.target.OnNodeRightMouseUp(this.hoveredUnit as Node);
			return;
		case BaseUnit.UnitTypes.Axon:
			this.target.OnAxonRightClick(this.hoveredUnit as Axon);
			return;
		default:
			return;
		}
	}
}
