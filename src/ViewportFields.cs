using UnityEngine;

// The halves of the viewport classes that hold their state fields.
public abstract partial class ViewportController {
	/// <summary>
	/// The screen size the interface is laid out for.
	/// </summary>
	public static Vector2 ReferenceResolution { get; private set; }

	protected Vector2 prevScrollDirection;
	protected Vector2 currentScrollVelocity;
	protected Vector2 scrollVelocity;
	protected Vector2 targetScrollVelocity;
	protected Vector2 prevUpperleft;
	protected Vector2 prevBottomRight;
}

public partial class ViewportControllerDesktop {
	protected Vector2 prevMousePos;
	protected Vector3 prevMouseWorldPos;
}

public partial class ViewportControllerTouch {
	private Vector2 beginA, beginB;
}

public partial class ViewportHotkeys {
	private Vector2 overviewPos;
	private Vector2 beforeOverviewPos;
}
