using System.Collections;
using UnityEngine;
using util = Util.Math;
using System.Collections.Generic;
using SuperGrid2D;

/// <summary>
/// Controls camera views.
/// </summary>
public abstract partial class ViewportController : MonoBehaviour
{
	/// <summary>
	/// Raised by CalculateScreenWorldRect only when a corner of the visible rect actually moved
	/// since the last recalculation.
	/// </summary>
	public System.Action OnChange;
	public System.Action OnOrientationChange;

	public bool IgnoreMouseWheelZoom
	{
		get;
		set;
	}

	public bool DisableInput
	{
		get;
		set;
	}

	public Vector2 UpperLeft
	{
		get;
		private set;
	}

	public Vector2 BottomRight
	{
		get;
		private set;
	}

	public Vector2 Size
	{
		get;
		private set;
	}

	public Vector2 Scroll
	{
		get 
		{ 
			return Camera.main.transform.position; 
		}
	}

	public float Aspect
	{
		get
		{
			return Camera.main.aspect;
		}
	}

	/// <summary>
	/// The stored value is the public value divided by 25, so a setting of 25 adds 1 to edgeMag per
	/// second of held scrolling.
	/// </summary>
	public float ScrollSensitivity
	{
		get { return _scrollSens * 25; }
		set { _scrollSens = value / 25; }
	}

	public float AxonScaleMul
	{
		get;
		private set;
	}

	protected float _scrollSens;

	protected float lastZoomTime;

	#region Mouse Edge Scroll
	/// <summary>
	/// Position at which screen edge scroll triggers
	/// </summary>
	protected float XEdgeLeft, YEdgeUp, XEdgeRight, YEdgeDown;
	#endregion

	public static ViewportController Instance
	{
		get;
		private set;
	}

	protected bool isDestroyed;

	protected float edgeMag;
	protected float keyZoomMag;
	protected float currentOrthoSize;

	/// <summary>
	/// prevScrollDirection, scrollVelocity and related fields live in another part of this partial
	/// class.
	/// </summary>
	protected ViewportController()
	{
		prevScrollDirection = Vector2.zero;
	}

	static ViewportController()
	{
		ReferenceResolution = new Vector2(1480f, 720f);
	}

	/// <summary>
	/// Only the first instance survives; any later one destroys its own GameObject before touching
	/// Instance or the camera.
	/// </summary>
	void Awake()
	{
		if (Instance != null)
		{
			Destroy(gameObject);
			return;
		}

		Instance = this;
		Camera = Camera.main;
		calcMouseEdge();
	}

	protected virtual void Start()
	{
		if (Camera == null)
		{
			return;
		}

		ScrollSensitivity = GameOptions.DesktopScrollSensitivity;

		// currentOrthoSize mirrors the camera size so it can be restored after the aspect changes.
		Camera.orthographicSize = currentOrthoSize = GameConstants.StartZoom;

		prevOrientation = Screen.orientation;
		prevAspect = Camera.aspect;
	}

	void OnDestroy()
	{
		isDestroyed = true;
	}

	#region Camera Captures
	/// <summary>
	/// The camera we currently use to view stuff.
	/// </summary>
	/// <value>The camera.</value>
	public Camera Camera
	{
		get;
		private set;
	}

	public Camera GetCameraOrCaptureCamera
	{
		get
		{
			if (capCam == null)
			{
				return Camera;
			}
			return capCam;
		}
	}
	private Camera capCam;

	public void SetCaptureCam(Camera cam)
	{
		capCam = cam;
	}

	public void RemoveCapCam()
	{
		capCam = null;
	}
	#endregion
	#region Moving Around Stuff
	public void Halt()
	{
		//clear movement velocities
		currentScrollVelocity = Vector2.zero;
		scrollVelocity = Vector2.zero;
		edgeMag = 0;
		targetScrollVelocity = Vector2.zero;
	}

	public Vector3 ZoomDelta(float e, Vector3 zoomTowards)
	{
		return Zoom(Camera.orthographicSize + e, zoomTowards);
	}
	public const float MinOrthoSize = 2.5f;

	public float MaxOrthoSize
	{
		get
		{
			// Keeps the visible width, 2 * size * aspect, at no more than 10000 world units; at
			// aspect 2 the cap is 2500.
			return 5000 / Camera.aspect;
		}
	}

	/// <summary>
	/// Returns how far the camera must move so the world point under zoomTowards stays on the same
	/// screen spot.
	/// </summary>
	public Vector2 Zoom(float orthoSize, Vector2 zoomTowards)
	{
		float prevOrtho = Camera.orthographicSize;
		currentOrthoSize = Mathf.Clamp(orthoSize, MinOrthoSize, MaxOrthoSize);
		Camera.orthographicSize = currentOrthoSize;
		// prevOrtho now holds the size change: positive when zooming in, negative when zooming
		// out.
		prevOrtho -= Camera.orthographicSize;

		// Example: size 10 to 8 gives rl = 2/10 = 0.2, so the camera moves a fifth of the way
		// toward the zoom point.
		float rl = 1f / (Camera.orthographicSize + prevOrtho) * prevOrtho;

		ZoomBlur(prevOrtho);

		return (zoomTowards - new Vector2(Camera.transform.position.x, Camera.transform.position.y)) * rl;
	}

	/// <summary>
	/// Zoom to the specified ortho size.
	/// </summary>
	/// <param name="orthoSize">a clamped value from MinOrthoSize to MaxOrthoSize</param>
	public void ZoomNoBlur(float orthoSize)
	{
		currentOrthoSize = orthoSize;
		Camera.orthographicSize = currentOrthoSize;
	}

	/// <summary>
	/// change the ortho size by e (positive zooms out, negative zooms in), zoom towards the center of screen
	/// </summary>
	/// <param name="e">E.</param>
	public void ZoomDelta(float e)
	{
		ZoomDelta(e, Camera.transform.position);
	}

	/// <summary>
	/// Blur strength is 0.3 per unit of size change, capped at 0.5; zooming out gives a negative
	/// value.
	/// </summary>
	protected void ZoomBlur(float e)
	{
		Fog.InstanceOrStaticNoFog.BlurTarget(Mathf.Min(.5f,.3f * e));
	}

	protected Coroutine scrollRoutine;
	/// <summary>
	/// Any running scroll is stopped first so two animations never fight over the camera position.
	/// </summary>
	public void ScrollTo(Vector2 worldPos)
	{
		if (scrollRoutine != null)
		{
			StopCoroutine(scrollRoutine);
			scrollRoutine = null;
		}
		scrollRoutine = StartCoroutine(smoothScroll(worldPos, 0.25f));
	}

	/// <summary>
	/// Scroll immediately to a position in the world,
	/// without waiting or with an animation.
	/// </summary>
	/// <param name="worldPos">World position we want to be at</param>
	public void ScrollToImmediately(Vector2 worldPos)
	{
		Halt();
		positionCameras(worldPos);
		// The rect must be recomputed before the fog update, which works from the visible area.
		CalculateScreenWorldRect();
		Fog.InstanceOrStaticNoFog.UpdateToScreen();

		if (PetriTerrainRenderer.Instance != null)
		{
			PetriTerrainRenderer.Instance.Update();
		}
	}

	/// <summary>
	/// Scroll immediately to a position in the world,
	/// without waiting or with an animation.
	/// </summary>
	/// <param name="worldPos">World position we want to be at</param>
	/// <param name="orthoSize">half the world height of the screen</param>
	public void ScrollToImmediately(Vector2 worldPos, float orthoSize)
	{
		Halt();
		positionCameras(worldPos);
		// Floored at 1, not MinOrthoSize, so a restored view may be closer than wheel zoom allows.
		Camera.orthographicSize = currentOrthoSize = Mathf.Max(1, orthoSize);
		CalculateScreenWorldRect();
		Fog.InstanceOrStaticNoFog.UpdateToScreen();

		if (PetriTerrainRenderer.Instance != null)
		{
			PetriTerrainRenderer.Instance.Update();
		}
	}

	/// <summary>
	/// d is the duration in seconds; SmoothStep eases in and out, and v passing 1 on the last frame
	/// is clamped by SmoothStep.
	/// </summary>
	protected IEnumerator smoothScroll(Vector2 worldPos, float d)
	{
		Vector3 startScroll = Camera.transform.position;
		Vector3 targetScroll = new Vector3(worldPos.x, worldPos.y, Camera.transform.position.z);
		float t = 0;

		while (t < d)
		{
			t += Time.deltaTime;
			float v = t / d;
			Vector3 scrollPos = new Vector3(Mathf.SmoothStep(startScroll.x, targetScroll.x, v),
								   Mathf.SmoothStep(startScroll.y, targetScroll.y, v),
								   Mathf.SmoothStep(startScroll.z, targetScroll.z, v));

			positionCameras(scrollPos);
			CalculateScreenWorldRect();
			yield return null;
		}
		scrollRoutine = null;
	}

	protected void positionCameras(Vector2 pos)
	{
		Camera.transform.position = new Vector3(pos.x,
												pos.y,
												Camera.transform.position.z);
	}


	protected void CalculateScreenWorldRect()
	{
		// Previous corners are kept to detect whether anything moved before OnChange fires.
		prevUpperleft = UpperLeft;
		prevBottomRight = BottomRight;

		Vector2 scrollCopy;
		// When a capture camera is set, the visible rect follows it instead of the main camera.
		if (capCam != null)
		{
			float orthoSizeCopy = capCam.orthographicSize; //1/2 height of screen in world coordinates for dimension of height
			Vector2 sizes = new Vector2(orthoSizeCopy * capCam.aspect, orthoSizeCopy);
			scrollCopy = capCam.transform.position; //origin of ortho size

			UpperLeft = (scrollCopy - sizes);
			BottomRight = (scrollCopy + sizes);
		}
		else
		{
			float orthoSizeCopy = Camera.orthographicSize; //1/2 height of screen in world coordinates for dimension of height
			Vector2 sizes = new Vector2(orthoSizeCopy * Camera.aspect, orthoSizeCopy);
			scrollCopy = Camera.transform.position; //origin of ortho size

			UpperLeft = (scrollCopy - sizes);
			BottomRight = (scrollCopy + sizes);
		}

		Size = BottomRight - UpperLeft;

		// OrthoSize 20 or less gives 1, 40 or more gives 2; for example 30 gives 1.5.
		AxonScaleMul = Mathf.Clamp(OrthoSize / 20, 1, 2);

		if ((UpperLeft - prevUpperleft).sqrMagnitude > 0 || (BottomRight - prevBottomRight).sqrMagnitude > 0)
		{
			OnChange?.Invoke();
		}
	}

	protected void CheckOrientation()
	{
		if (prevAspect != Camera.aspect)
		{
			StartCoroutine(AfterOrientationChange());
			prevAspect = Camera.aspect;
		}
	}

	/// <summary>
	/// Waits until the end of the frame so the new screen size is in effect before the aspect is
	/// reset and edges are recomputed.
	/// </summary>
	private IEnumerator AfterOrientationChange()
	{
		yield return new WaitForEndOfFrame();
		Camera.ResetAspect();
		Camera.orthographicSize = currentOrthoSize;
		CalculateScreenWorldRect();
		calcMouseEdge();
		OnOrientationChange?.Invoke();

	}

	public void FocusOn(BaseUnit unit)
	{
		ScrollToImmediately(unit.Position);
		// After a very wide view, snaps back to the start zoom (14) so the unit is visible.
		if (Camera.orthographicSize > 100)
		{
			Camera.orthographicSize = currentOrthoSize = GameConstants.StartZoom;
		}
	}

	public Vector2 Position
	{
		get
		{
			return Camera.transform.position;
		}
	}
	public float OrthoSize
	{
		get
		{
			return currentOrthoSize;
		}
	}

	public bool PointOnScreen(Vector2 point)
	{
		return point.x >= UpperLeft.x && point.x <= BottomRight.x && point.y >= UpperLeft.y && point.y <= BottomRight.y;
	}

	/// <summary>
	/// Rects the on screen.
	/// </summary>
	/// <returns><c>true</c>, if on screen was rected, <c>false</c> otherwise.</returns>
	/// <param name="upperLeft">Upper left.</param>
	/// <param name="bottomRight">Bottom right.</param>
	public bool RectOnScreen(Vector2 upperLeft, Vector2 bottomRight)
	{
		return util.RectOverlaps(upperLeft, bottomRight, UpperLeft, BottomRight);
	}

	/// <summary>
	/// Tests a circle against the rect by folding into one quadrant, then checking the nearest
	/// corner.
	/// </summary>
	public bool CircleOnScreen(Vector2 center, float r)
	{
		float w = ((BottomRight.x - UpperLeft.x) / 2);
		float h = ((BottomRight.y - UpperLeft.y) / 2);

		Vector2 circleDist = new Vector2();
		circleDist.x = Mathf.Abs(center.x - (UpperLeft.x + w));
		circleDist.y = Mathf.Abs(center.y - (UpperLeft.y + h));


		if (circleDist.x > (w + r)) return false;
		if (circleDist.y > (h + r)) return false;

		// Within the half-extent on one axis and in range on the other, the circle overlaps an
		// edge.
		if (circleDist.x <= w) return true;
		if (circleDist.y <= h) return true;

		float cornerDistSQ = (circleDist.x - w) * (circleDist.x - w) +
						   (circleDist.y - h) * (circleDist.y - h);

		return (cornerDistSQ <= (r * r));
	}

	/// <summary>
	/// positions from -1 to 1 horizontally, on the screen
	/// </summary>
	/// <returns>The value.</returns>
	/// <param name="worldPos">World position.</param>
	public float PanValue(Vector2 worldPos)
	{
		Vector3 result = Camera.WorldToScreenPoint(worldPos);
		// Screen x 0 maps to -1 and pixelWidth maps to 1; off-screen points fall outside that
		// range.
		return -1f + 2f * (result.x / Camera.pixelWidth);
	}

	/// <summary>
	/// Pans both axis -1 to 1 like above
	/// </summary>
	/// <param name="worldPos">World position.</param>
	public Vector2 PanValueBothAxes(Vector2 worldPos)
	{
		Vector3 result = Camera.WorldToScreenPoint(worldPos);
		return new Vector2(-1f + 2f * (result.x / Camera.pixelWidth), -1f + 2f * (result.y / Camera.pixelHeight));
	}

	public Vector2 ScreenDeltaToWorldDelta(Vector2 screenDelta)
	{
		float wh = Camera.orthographicSize * 2;
		// World units per pixel; for example, size 10 on 720 pixels gives 20/720, about 0.028.
		float mag = wh / Camera.main.pixelHeight;
		return mag * screenDelta;
	}

	public Vector2 ScreenDeltaToWorldDelta(Vector2 screenDelta, Vector2 screenRect)
	{
		Vector2 proportions = screenDelta / screenRect;

		float wh = Camera.orthographicSize * 2;
		Vector2 size = new Vector2(wh * Camera.aspect, wh);

		return (proportions * size);
	}

	public IConvex2D DoubleRect
	{
		get
		{
			// Expands the screen rect by half its size on each side, doubling width and height
			// around the same center.
			Vector2 mid = 0.5f * Size;
			return new AABB(UpperLeft - mid, BottomRight + mid);
		}
	}

	public AABB ScreenRect
	{
		get
		{
			return new AABB(UpperLeft, BottomRight);
		}
	}
	#endregion

	protected virtual void Update()
	{
		if (Fog.InstanceOrStaticNoFog == null)
		{
			return;
		}


		// With nothing rendered for over 4 seconds, the camera returns to the largest node; the
		// timer resets so this repeats at most every 4 seconds.
		if (Fog.InstanceOrStaticNoFog.RenderedNodes == 0)
		{
			if (Time.time - lastOutOfScreenTime > 4f
				&& FungiLocalInputController.Instance != null
				&& FungiLocalInputController.Instance.Fungi != null)
			{
				Node large = FungiLocalInputController.Instance.Fungi.GetLargestNode();
				ScrollTo(large.Position);
				lastOutOfScreenTime = Time.time;
			}
			return;
		}
		lastOutOfScreenTime = Time.time;
	}


	private float lastOutOfScreenTime;


	/// <summary>
	/// Returns a value on [0, 1] of how far a position is from the screen center,
	/// relative to the screen size.
	/// </summary>
	/// <returns>The center value.</returns>
	/// <param name="pos">Position.</param>
	public float OffCenterValue(Vector2 pos)
	{
		float x = Mathf.Abs(pos.x - Position.x);
		float y = Mathf.Abs(pos.y - Position.y);

		// Distance is divided by the full size, not the half size, so a point at the screen edge
		// gives 0.5.
		float xValue = x / Size.x;
		float yValue = y / Size.y;

		return Mathf.Clamp01(Mathf.Max(xValue, yValue));
	}

	public void Overview(FungiController controller)
	{
		if (controller.Fungi == null || controller.Fungi.Nodes.Count < 1)
		{
			//nothing to be done
			return;
		}

		// Starts at +/- infinity so the first node sets both corners.
		Vector2[] ul_br = new Vector2[] { Vector2.positiveInfinity, Vector2.negativeInfinity };

		//just scale in on the entire fungi
		foreach (Node n in controller.Fungi.Nodes)
		{
			
			Vector2 range = new Vector2(n.CappedRange, n.CappedRange);
			ul_br[0] = Vector2.Min(ul_br[0], n.Position - range);  //min
			ul_br[1] = Vector2.Max(ul_br[1], n.Position + range);//max

		}
		float vert = Mathf.Abs(ul_br[1].y - ul_br[0].y);
		// Width is divided by aspect to compare it in ortho height units; the larger half-extent
		// fits both axes.
		float horz = (Mathf.Abs(ul_br[1].x - ul_br[0].x)) / Aspect;

		ScrollToImmediately(0.5f * (ul_br[0] + ul_br[1]), (vert > horz) ? 0.5f * vert : 0.5f * horz);
	}
	#region Edge Scrolling
	/// <summary>
	/// Determines whether <c>EdgeScroll(pos, out Vector2 halfDirection)</c> runs or not.
	/// </summary>
	/// <value><c>true</c> if edge scrolling is active; otherwise, <c>false</c>.</value>
	public bool EdgeScrollEnabled
	{
		get;
		set;
	}

	/// <summary>
	/// Edge scrolls.
	/// </summary>
	/// <returns><c>true</c>, if the position is at the screen edge, <c>false</c> otherwise.</returns>
	/// <param name="pos">a ScreenSpace position, ie on screen</param>
	/// <param name="halfDirection">Half direction.</param>
	protected bool EdgeScroll(Vector2 pos, out Vector2 halfDirection)
	{
		if (pos.x <= XEdgeLeft || pos.y <= YEdgeUp || pos.x >= XEdgeRight || pos.y >= YEdgeDown)
		{
			// Direction points from the screen center toward the touch, with length 0.25.
			halfDirection = (new Vector2(pos.x - Screen.width / 2, pos.y - Screen.height / 2)).normalized * 0.25f;
			return true;
		}

		halfDirection = Vector2.zero;
		return false;
	}

	/// <summary>
	/// Recalculates mouse edge if we rotate
	/// </summary>
	protected abstract void calcMouseEdge();
	#endregion
	private ScreenOrientation prevOrientation;
	private float prevAspect;
}
