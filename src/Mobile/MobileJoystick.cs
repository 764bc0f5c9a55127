/*
 * Pans the viewport while the pointer drags on a joystick. Drag begin and end only set a flag and
 * the tint. Each frame while the flag is set, Update reads the pointer from Input.mousePosition
 * and compares it with the joystick's center. The offset becomes a velocity, capped by the current
 * zoom and smoothed over time, that scrolls the view. Only one instance is kept, and a later
 * duplicate is destroyed.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Mobile
{
public partial class MobileJoystick : MonoBehaviour,IPointerDownHandler,IPointerUpHandler,IDragHandler,IBeginDragHandler,IEndDragHandler
{
    public static MobileJoystick Instance
    {
        get; private set;
    }
    public Image image;
    public RectTransform parentRT;
    RectTransform myRT;
    bool _isActing = false;
    /// <summary>
    /// Both screen positions are stored as 0..1 fractions of the screen, and currentVelocityRef is
    /// the internal state that SmoothDamp carries from frame to frame.
    /// </summary>
    Vector2 centerScreenPos, beginDragScreenPos, targetVelocity, currentVelocity, currentVelocityRef;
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
    }
    void Start()
    {
        myRT = GetComponent<RectTransform>();
        Rect myScreenRect = Util.Misc.RectTransformToScreenSpace(myRT);
        // Dividing by the screen size puts the center in the same 0..1 units that Update uses for
        // the pointer.
        centerScreenPos = myScreenRect.center / new Vector2(Screen.width, Screen.height);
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
        Util.GO.Activate(gameObject);
        transform.localScale = Vector3.one;
        image.color = Theme.LightGrayColor;
        // Clearing the flag makes Update reset all velocities on the next frame, so a new drag
        // starts from rest.
        _isActing = false;
    }
    public void Deactivate()
    {
        image.color = Theme.LightGrayColor;
        Util.GO.Deactivate(gameObject);
    }

    public void OnBeginDrag(PointerEventData eventData) 
    {
        _isActing = true;
        beginDragScreenPos = eventData.position;
        image.color = Theme.CoreColor;
    }
    public void OnDrag(PointerEventData eventData)
    {
    }
    public void OnEndDrag(PointerEventData eventData)
    {
        _isActing = false;
        image.color = Theme.LightGrayColor;
    }
    public void OnPointerDown(PointerEventData eventData)
    {
    }
    public void OnPointerUp(PointerEventData eventData)
    {
    }

    void Update()
    {
        if(!_isActing)
        {
            // The SmoothDamp state is cleared too; a leftover value would make the next drag start
            // moving at the speed of the last one.
            targetVelocity = Vector2.zero;
            currentVelocity = Vector2.zero;
            currentVelocityRef = Vector2.zero;
            return;
        }

        // The pointer becomes a screen fraction measured from the top, and the next line negates
        // the y difference, so a pointer above the center gives a positive y.
        Vector2 pos = new Vector2(Input.mousePosition.x / Screen.width, 1f - Input.mousePosition.y / Screen.height);
        Vector2 diff = new Vector2(pos.x - centerScreenPos.x, -(pos.y - centerScreenPos.y));
        // Example: pointer at x 0.75 with the center at 0.5 gives 25 × 0.25 = 6.25, and with
        // OrthoSize 10 that is capped at 2.5, so zooming out allows faster panning.
        targetVelocity = Vector2.ClampMagnitude(25 * diff, 0.25f * ViewportController.Instance.OrthoSize);
        currentVelocity = Vector2.SmoothDamp(currentVelocity, targetVelocity, ref currentVelocityRef, 0.1f);
        // At the capped 2.5 the view moves 2.5 × 10 = 25 world units per second, because the frame
        // time scales the step.
        ViewportController.Instance.ScrollToImmediately(ViewportController.Instance.Position + currentVelocity * 10 * Time.deltaTime);
    }
}
}
