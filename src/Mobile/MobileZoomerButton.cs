/*
 * Drives a press-and-hold overview button. Pressing stores the current view, zooms out to an
 * overview, and follows the finger as MagnifierWorldPosition. Releasing either jumps the view to
 * where the finger was dragged or restores the stored view. While spawning far enough, a press
 * instead frames the spawn handle's range and starts no hold. OnStart and OnEnd mark the start and
 * end of a hold, and losing focus or resuming the app also ends it. During a hold the button is
 * hidden by scaling it to zero rather than deactivating it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Mobile
{
public partial class MobileZoomerButton : MonoBehaviour,IPointerDownHandler,IPointerUpHandler,IDragHandler,IBeginDragHandler,IEndDragHandler
{
    public static MobileZoomerButton Instance
    {
        get; private set;
    }
    public MobileZoomerDragger Dragger;
    public System.Action OnStart;
    public System.Action OnEnd;
    RectTransform myRT;
    bool _isActing = false;
    Vector2 beginDragScreenPos, viewPosBeforeHold;
    public static bool IsActing
    {
        get
        {
            return Instance != null && Instance._isActing;
        }
    }

    void Awake()
    {
        if(Instance!=null)
        {
            Debug.LogWarning("MobileZoomerButton more than one instance, destroying latest");
            Destroy(gameObject);
            return;
        }
        Instance = this;
        myRT = GetComponent<RectTransform>();
    }
    void OnDestroy()
    {
        // A duplicate destroyed in Awake leaves the first one as Instance.
        if(Instance == this)
        {
            Instance = null;
        }
    }
    public void Activate()
    {
        // Resets all hold state and keeps the dragger hidden whenever the button is shown again.
        Dragger.Deactivate();
        Util.GO.Activate(gameObject);
        transform.localScale = Vector3.one;
        _isActing = false;
        _didDrag = false;
    }
    public void Deactivate()
    {
        // OnEnd fires only for a hold that is still running, so each OnStart gets exactly one
        // OnEnd.
        if(_isActing)
        {
            OnEnd?.Invoke();
        }
        _isActing = false;
        Dragger.Deactivate();
        Util.GO.Deactivate(gameObject);
    }

    public void OnBeginDrag(PointerEventData eventData) 
    {
        beginDragScreenPos = eventData.position;
    }
    bool _didDrag;
    public void OnDrag(PointerEventData eventData)
    {
        // This value is only provisional, since both release handlers recompute _didDrag from the
        // release position.
        _didDrag = true;
        MagnifierWorldPosition = ViewportController.Instance.Camera.ScreenToWorldPoint(eventData.position);
    }
    public void OnEndDrag(PointerEventData eventData)
    {
        if( FungiLocalInputController.Instance != null && FungiLocalInputController.Instance.IsSpawningAndFarEnough == true )
        {
            // dragging with power is a way to get really far from starting point without traversing the lines
            return;
        }
        _isActing = false;
        // A drag counts only if it ends off the button and farther from the drag start than the
        // button's on-screen width; for a 120-wide button at scale 0.5, that is more than 60
        // pixels.
        _didDrag = !Util.Misc.OnGameObject(eventData.position, gameObject) && (Vector2.Distance(beginDragScreenPos,eventData.position) > myRT.sizeDelta.x * transform.lossyScale.x);
        transform.localScale = Vector3.one;
        if(_didDrag)
        {
            Vector2 pos = ViewportController.Instance.Camera.ScreenToWorldPoint(eventData.position);
            // The view jumps to the world point under the release with a fixed size of 22, the
            // same argument in which the stored ortho size is restored elsewhere.
            ViewportController.Instance.ScrollToImmediately(pos, 22f);
        }
    }
    float orthoSizeBeforeHold;
    public void OnPointerDown(PointerEventData eventData)
    {
        // A second press during a hold is ignored, so the stored view from the first press is
        // kept.
        if( _isActing == true )
        {
            return;
        }

        // With no input controller, a press does nothing.
        if( FungiLocalInputController.Instance != null )
        {
            if(FungiLocalInputController.Instance.IsSpawningAndFarEnough == false)
            {
                // The current position and zoom are saved so a release without a drag can restore
                // them.
                viewPosBeforeHold = ViewportController.Instance.Position;
                orthoSizeBeforeHold = ViewportController.Instance.OrthoSize;
                _isActing = true;
                _didDrag = false;
                OnStart?.Invoke();
                MagnifierWorldPosition = ViewportController.Instance.Camera.ScreenToWorldPoint(eventData.position);
                // Scaling to zero hides the button while keeping it active.
                transform.localScale = Vector3.zero;
                ViewportController.Instance.Overview(FungiLocalInputController.Instance);
            }
            else
            {
                // This branch leaves _isActing false, so OnPointerUp returns early; example: range
                // 10 and aspect 0.5 scroll to size 10 × 1.5 / 0.5 = 30.
                Vector2 pos = FungiLocalInputController.Instance.CurrentSpawnHandle.OriginPosition;
                float range = FungiLocalInputController.Instance.CurrentSpawnHandle.UsesLongPowerup ? FungiLocalInputController.Instance.CurrentSpawnHandle.Origin.LongRange : FungiLocalInputController.Instance.CurrentSpawnHandle.Origin.Range;
                ViewportController.Instance.ScrollToImmediately(pos, range * 1.5f / ViewportController.Instance.Aspect);
            }
        }
    }
    public Vector2 MagnifierWorldPosition
    {
        get; private set;
    }
    public void OnPointerUp(PointerEventData eventData)
    {
        if( _isActing == false )
        {
            return;
        }

        _isActing = false;
        transform.localScale = Vector3.one;
        OnEnd?.Invoke();

        // The scale was reset to one just before this, so lossyScale gives the button's real width
        // for the distance test.
        _didDrag = !Util.Misc.OnGameObject(eventData.position, gameObject) && (Vector2.Distance(beginDragScreenPos,eventData.position) > myRT.sizeDelta.x * transform.lossyScale.x);
        if(!_didDrag)
        {
            // Without a drag the pre-hold view comes back; after a drag the jump in OnEndDrag
            // applies instead.
            ViewportController.Instance.ScrollToImmediately(viewPosBeforeHold,orthoSizeBeforeHold);
        }
    }
    void OnApplicationFocus(bool focus)
    {
        // Losing focus ends a running hold without restoring the view; unlike the pause handler,
        // nothing is reset if no hold is running.
        if(!focus)
        {
            if(_isActing)
            {
                _isActing = false;
                _didDrag = false;
                transform.localScale = Vector3.one;
                OnEnd?.Invoke();
            }
        }
    }

    void OnApplicationPause(bool pause)
    {
        // On resume the state is reset; OnEnd fires only if a hold was still in progress.
        if(!pause)
        {
            if(_isActing)
            {
                OnEnd?.Invoke();
            }
            _isActing = false;
            _didDrag = false;
            transform.localScale = Vector3.one;
        }
    }
}
}
