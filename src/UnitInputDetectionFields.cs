using UnityEngine;

// The halves of the input detectors that hold their state fields.
public abstract partial class UnitInputDetection {
	/// <summary>
	/// The discovered units by their pick shapes.
	/// </summary>
	protected SuperGrid2D.DynamicGrid2D<int, BaseUnit> uiGrid;
}

public partial class UnitTouchInputDetection {
	private Vector2 beginTouchWorldPos;
	private Vector2 lastDragEndPos;
}
