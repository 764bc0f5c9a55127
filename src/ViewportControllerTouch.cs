/*
 * Moves and zooms the camera from touches each frame. Update checks orientation first; with no
 * registered detector, or one that is acting, a single touch can only edge-scroll. Otherwise one
 * finger drags the view and two fingers pinch-zoom about their midpoint. IsScrolling reports
 * whether that frame's touch handling moved the camera.
 */
using UnityEngine;
using util = Util.Math;
using SuperGrid2D;
using Mobile;

public partial class ViewportControllerTouch : ViewportController
{
	#region Overrides
	/// <summary>
	/// These are captured when a pinch starts, and every later pinch frame scales against them
	/// rather than against the previous frame.
	/// </summary>
	private float beginOrthoSize;
	private float beginDist;
	protected override void Start()
	{
		base.Start();
	}

	public void RegisterTouchInputDetection(UnitTouchInputDetection detector)
	{
		Debug.Log("InputDetection registered");
		this.detector = detector;
	}

	public void UnregisterTouchInputDetection()
	{
		Debug.Log("InputDetection unregistered");
		this.detector = null;
	}


	private bool ShouldRespondExceptEdge
	{
		get
		{
			return detector != null && !detector.IsActing;
		}
	}

	public bool IsScrolling
	{
		get;
		private set;
	}

	protected override void Update()
	{
		base.Update();
		if (DisableInput)
		{
			return;
		}

		CheckOrientation();

		if (!ShouldRespondExceptEdge)
		{
			if (Input.touchCount == 1)
			{
				DoEdgeScroll(Input.GetTouch(0));
			}

			IsScrolling = false;
			return;
		}

		// While the zoomer button is acting, IsScrolling keeps its previous value.
		if (detector.IsActing || MobileZoomerButton.IsActing)
		{
			return;
		}

		// With three or more touches nothing moves and IsScrolling is left unchanged.
		switch (Input.touchCount)
		{
			case 1:
				IsScrolling = TouchScroll(Input.GetTouch(0));
				break;
			case 2:
				IsScrolling = TouchZoom(Input.GetTouch(0), Input.GetTouch(1));
				break;
		}
	}

	/// <summary>
	/// The camera moves opposite the finger's world delta so the content follows the finger; a
	/// finger that has not moved returns false.
	/// </summary>
	private bool TouchScroll(Touch touch)
	{
		Vector2 screenDeltaInWorld = ScreenDeltaToWorldDelta(touch.deltaPosition);
		
		if (screenDeltaInWorld.sqrMagnitude > 0)
		{
			ScrollToImmediately(Position - screenDeltaInWorld);
			CalculateScreenWorldRect();
			return true;
		}
		return false;
	}

	private bool TouchScroll(Vector2 deltaPosition)
	{
		Vector2 screenDeltaInWorld = ScreenDeltaToWorldDelta(deltaPosition);
		
		if (screenDeltaInWorld.sqrMagnitude > 0)
		{
			ScrollToImmediately(Position - screenDeltaInWorld);
			CalculateScreenWorldRect();
			return true;
		}
		return false;
	}

	private void DoEdgeScroll(Touch touch)
	{
		// Same clamp and speed ramp as the desktop edge scroll.
		float deltaTime = Mathf.Min(Time.deltaTime, 0.1f);
		Vector3 cameraPos = Camera.transform.position;

		// The edge zone here is the outer eighth of the screen on each side.
		if (
			EdgeScroll(touch.position, out Vector2 scrollVectMove))
		{
			edgeMag += _scrollSens * deltaTime;
			edgeMag = Mathf.Min(edgeMag, 1);

			targetScrollVelocity = edgeMag * scrollVectMove;
		}
		else
		{
			edgeMag = 0f;
			targetScrollVelocity = Vector2.zero;
		}

		scrollVelocity = Vector2.SmoothDamp(scrollVelocity, targetScrollVelocity, ref currentScrollVelocity, 0.1f);
		cameraPos += (Vector3)scrollVelocity;
		
		positionCameras(cameraPos);
		CalculateScreenWorldRect();
	}

	private bool TouchZoom(Touch a, Touch b)
	{
		// When either finger goes down, the start distance and size are recorded and no zoom
		// happens that frame.
		if (a.phase == TouchPhase.Began || b.phase == TouchPhase.Began)
		{
			beginA = a.position;
			beginB = b.position;
			beginDist = Vector2.Distance(beginA, beginB);
			beginOrthoSize = Camera.orthographicSize;
			return true;
		}

		if (!(a.phase == TouchPhase.Ended || b.phase == TouchPhase.Ended))
		{
			// Spreading the fingers to twice the start distance gives ratio 2, which halves the
			// ortho size (zoom in); Zoom clamps the size and returns the offset toward the
			// midpoint.
			float ratio = Vector2.Distance(a.position, b.position) / beginDist;

			Vector2 aw = Camera.ScreenToWorldPoint(a.position);
			Vector2 bw = Camera.ScreenToWorldPoint(b.position);

			positionCameras(Position + Zoom((beginOrthoSize / ratio), 0.5f * (aw + bw)));
			prevRatio = ratio;
			CalculateScreenWorldRect();

			return true;
		}
		return false;
	}

	#endregion

	#region Mobile Helpers
	protected override void calcMouseEdge()
	{
		//screen space
		float xfraction = Screen.width / 8f;
		// For example, a 1600 by 800 screen gives bands 200 pixels wide at the sides and 100
		// pixels high at the top and bottom.
		float yfraction = Screen.height / 8f;

		XEdgeLeft = xfraction;
		YEdgeUp = yfraction;
		XEdgeRight = Screen.width - xfraction;
		YEdgeDown = Screen.height - yfraction;
	}

	private UnitTouchInputDetection detector;
	private float prevRatio;
	#endregion
}
