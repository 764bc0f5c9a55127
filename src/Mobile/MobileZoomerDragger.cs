/*
 * Keeps one instance of a UI marker that can be placed over a touch point inside ParentRT. A later
 * duplicate is destroyed, and the first instance hides itself in Awake, so it stays hidden until
 * Activate is called.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mobile
{
public class MobileZoomerDragger : MonoBehaviour
{
    public RectTransform ParentRT;
    RectTransform RT;
    
    public static MobileZoomerDragger Instance
    {
        get; private set;
    }
    void Awake()
    {
        if(Instance!=null)
        {
            Debug.LogWarning("MobileZoomerDragger more than one instance, destroying latest");
            Destroy(gameObject);
            return;
        }
        Instance = this;
        RT = GetComponent<RectTransform>();
        Deactivate();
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
    }
    public void Deactivate()
    {
        Util.GO.Deactivate(gameObject); 
    }
    public void SetPosition(Vector2 touchPos)
    {
        Rect parentRect = ParentRT.rect;
        // The x fraction scales the parent's width, and the y position is measured down from the
        // top as a negative offset, so the marker lands under the touch only when anchored at the
        // parent's top-left; a touch at (540, 480) on a 1080×1920 screen with a parent of the same
        // size gives (540, −1440).
        RT.anchoredPosition = new Vector2( parentRect.width * (touchPos.x / Screen.width), (-parentRect.height) * (1f - touchPos.y / Screen.height) );
    }
}
}
