/*
 * Moves and zooms the main camera from mouse and keyboard input each frame. Update applies
 * right-button drag, key or edge scrolling eased through SmoothDamp, Z/X key zoom and mouse-wheel
 * zoom toward the cursor, then places the camera and recomputes the screen rectangle. Start reads
 * the sensitivities and zoom inversion from GameOptions after the base Start sets the initial
 * zoom.
 */
using UnityEngine;
using util = Util.Math;
using SuperGrid2D;

public partial class ViewportControllerDesktop : ViewportController
{

	#region Overrides
	protected override void Start()
	{
		base.Start();
		prevMouseWorldPos = Camera.ScreenToWorldPoint(Input.mousePosition);
		ZoomSensitivity = GameOptions.DesktopZoomSensitivity;
		InvertZoom = GameOptions.DesktopInvertZoom;
	}

	protected override void Update()
	{
		base.Update();
		if (Camera == null || DisableInput)
		{
			return;
		}

		// Frame time is capped at 0.1 s so one long frame cannot make edgeMag or the key zoom
		// jump.
		float deltaTime = Mathf.Min(Time.deltaTime, 0.1f);

		Vector2 mousePos = Input.mousePosition;
		Vector3 mouseWorldPos = Camera.ScreenToWorldPoint(mousePos);
		Vector3 cameraPos = Camera.transform.position;

		float zoomIn = IgnoreMouseWheelZoom ? 0f : Input.mouseScrollDelta.y;
		bool zooming = Mathf.Abs(zoomIn) > 0;

		// Dragging shifts the camera by the world distance between this frame's and last frame's
		// cursor, so the grabbed point stays under the cursor; Halt drops any glide already in
		// progress.
		if (Input.GetMouseButton(1))
		{
			Halt();
			Vector3 dragDelta = mouseWorldPos - Camera.ScreenToWorldPoint(prevMousePos);
			cameraPos -= dragDelta;
		}
		else
		{
			bool validmove = false;
			Vector2 scrollVectMove = Vector2.zero;

			// Because these are else-if chains, up wins over down and left over right when both
			// are held.
			if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
			{
				scrollVectMove += Vector2.up;
				validmove = true;
			}
			else if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))
			{
				scrollVectMove += Vector2.down;
				validmove = true;
			}

			if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
			{
				scrollVectMove += Vector2.left;
				validmove = true;
			}
			else if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
			{
				scrollVectMove += Vector2.right;
				validmove = true;
			}

			// Edge scrolling runs only with no movement key and no wheel zoom this frame; its
			// direction has length 0.25.
			if (!validmove && !zooming && EdgeScrollEnabled)
			{
				validmove = EdgeScroll(mousePos, out scrollVectMove);
			}

			if (validmove)
			{
				// The speed ramps from 0 to 1 over 1/_scrollSens seconds, e.g. ScrollSensitivity
				// 25 gives _scrollSens 1, so one second.
				edgeMag += _scrollSens * deltaTime;
				edgeMag = Mathf.Min(edgeMag, 1);

				targetScrollVelocity = edgeMag * scrollVectMove;
			}
			else
			{
				edgeMag = 0f;
				targetScrollVelocity = Vector2.zero;
			}

			if (Input.GetKey(KeyCode.Z))
			{
				// Holding Z makes the per-frame size change grow, so zoom-out speeds up; X does
				// the same with negative values, and the clamp throws away leftover speed from the
				// other key.
				keyZoomMag = Mathf.Max(0, keyZoomMag + (8 * _zoomSens * deltaTime));
				ZoomDelta(keyZoomMag);
			}
			else if (Input.GetKey(KeyCode.X))
			{
				keyZoomMag = Mathf.Min(0, keyZoomMag - (8 * _zoomSens * deltaTime));
				ZoomDelta(keyZoomMag);
			}
			else
			{
				keyZoomMag = 0f;
			}
		}

		// A positive wheel delta gives a negative size change, which zooms in unless InvertZoom;
		// the returned offset pulls the camera toward the world point under the mouse.
		if (zooming)
		{
			//moves towards the point of the mouse zoom
			cameraPos += ZoomDelta((InvertZoom ? 1 : -1) * 0.5f * _zoomSens * zoomIn, mouseWorldPos);
		}

		// Velocity is in world units per frame and is added straight to the position.
		scrollVelocity = Vector2.SmoothDamp(scrollVelocity, targetScrollVelocity, ref currentScrollVelocity, 0.1f);
		cameraPos += (Vector3)scrollVelocity;

		positionCameras(cameraPos);
		CheckOrientation();
		CalculateScreenWorldRect();

		prevMouseWorldPos = mouseWorldPos;
		prevMousePos = mousePos;
	}


	#endregion

	#region Zooming
	/// <summary>
	/// Change how quickly mouse wheel zooms
	/// </summary>
	protected float _zoomSens;
	public float ZoomSensitivity
	{
		// The value is stored divided by 300, e.g. 300 gives _zoomSens 1, so one wheel notch
		// changes the ortho size by 0.5.
		get { return _zoomSens * 300f; }
		set { _zoomSens = value / 300f; }
	}

	public bool InvertZoom
	{
		get;
		set;
	}
	#endregion

	#region Mouse Helpers
	protected override void calcMouseEdge()
	{
		// Edge scrolling triggers within one pixel of any screen border.
		XEdgeLeft = 1;
		YEdgeUp = 1;
		XEdgeRight = Screen.width - 1;
		YEdgeDown = Screen.height - 1;
	}
	#endregion


}
