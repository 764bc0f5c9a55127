/*
 * Publishes the most recently awakened router through a static Instance. It holds the unit touch
 * detector from RegisterTouchInputDetection until UnregisterTouchInputDetection clears it. Touch
 * state is readable from outside but only set inside this class.
 */
using UnityEngine;

public class TouchRouter : MonoBehaviour
{
    public static TouchRouter Instance { get; private set; }

    public Touch CurrentUnitTouch { get; private set; }
    public bool HasUnitTouch { get; private set; }
    public Touch CurrentViewTouchA { get; private set; }
    public Touch CurrentViewTouchB { get; private set; }
    public bool HasViewTouchA { get; private set; }
    public bool HasViewTouchB { get; private set; }

    /// <summary>
    /// True when either view touch slot is held.
    /// </summary>
    public bool HasViewTouch
    {
        get { return this.HasViewTouchA || this.HasViewTouchB; }
    }

    private TouchRoute currentRoute;
    private UnitTouchInputDetection detector;

    /// <summary>
    /// Each Awake overwrites Instance, so the last router created is the one others reach.
    /// </summary>
    void Awake()
    {
        Instance = this;
    }

    public void RegisterTouchInputDetection(UnitTouchInputDetection detector)
    {
        this.detector = detector;
    }

    public void UnregisterTouchInputDetection()
    {
        this.detector = null;
    }

    public enum TouchRoute{ None, UnitInput, ViewportController }
}
