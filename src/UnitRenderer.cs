/*
 * Draws a game unit through a core sprite wrapper and manages the unit's color, scale and depth.
 * Color comes from a tint or an explicit override. A blink coroutine may also be running, and
 * while it runs it rewrites the sprite color every frame, so direct color writes give way to it.
 * Scale is TrueScale plus a hover offset that a single coroutine animates. Subclasses supply
 * sizes, timings, visibility and destruction.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.SocialPlatforms;

public abstract class UnitRenderer<UnitType, CoreRendererType> : MonoBehaviour, ISharedUnitRendererProperties where UnitType : BaseUnit where CoreRendererType : ISprite {
    public const float SpawnAlphas = 1f;

    public UnitType Unit;
    
    public CoreRendererType coreRenderer;

    

    public abstract float CoreRadius { get; }
    public abstract float SmoothFogRadius { get; }
    public abstract float DestroyTime { get; }
    public abstract float SpawnTime { get; }
    
    public abstract void SmoothVirtualDestroy();

    
    public abstract float GetSmoothSizeOncePerFrame();
    
    public abstract bool UpdateVisibility(Fog fog);

    public virtual float Z => 0;

    /// <summary>
    /// Only the depth changes: x and y are copied from the current transform, and units returning
    /// to or sitting in the pool are skipped.
    /// </summary>
    public void SetLeechZ() {
        if (Unit.IsReturningToPoolOrInPool)
            return;
        var z = Z;
        var pos = new Vector3(transform.position.x, transform.position.y, z);
        transform.position = pos;
    }
    
    public virtual Vector2 AxonPosition(Axon axon) => Unit.Position;

    public virtual float EnergySize => 0;
    public virtual Vector2 ShakeOffset => Vector2.zero;
    
    // Position at Unit's true Position
    public virtual void OnStartAfterInit() {
        transform.position = new Vector3(Unit.Position.x, Unit.Position.y, Z);
        // Zero scale keeps the unit invisible until TrueScale is assigned, since its setter
        // rebuilds localScale.
        transform.localScale = Vector3.zero;
    }

    public virtual void Reset() {
        stopBlinkRoutines();

    }

    public virtual Vector3 HoveredAddScale => new Vector3(0.33f, 0.33f, 1);
    
    /// <summary>
    /// At most one hover animation runs, because StartHover and EndHover stop the previous one
    /// before starting another.
    /// </summary>
    private Coroutine scaleRoutine;
    private Coroutine blinkRoutine;
    private bool blinkTransparent = false;
    private Coroutine negBalanceBlinkRoutine;
    /// <summary>
    /// The blink coroutines draw with this color; while no override is active it mirrors the tint,
    /// so blinking shows the tint.
    /// </summary>
    public Color overridenColor = Color.white;
    private bool colorOverride = false;
    
    private Color _tint = Color.white;
    public virtual Color Tint {
        get => _tint;
        set {
            
            _tint = value;
            if (!colorOverride)
                overridenColor = _tint;
            // This writes the sprite immediately even while blinking; a running blink coroutine
            // overwrites it on its next frame.
            coreRenderer.Color = colorOverride ? overridenColor : _tint;
            
        }
    }

    public void OverrideColor(Color color) {
        overridenColor = color;
        colorOverride = true;
        adjustColorOverride();
    }

    public void NoColorOverride() {
        colorOverride = false;
        overridenColor = _tint;
        adjustColorOverride();
    }

    private void adjustColorOverride() {
        // While a blink coroutine runs it owns the sprite color each frame, so the color is only
        // applied directly when none is running.
        if ((blinkRoutine==null) && (negBalanceBlinkRoutine==null))
            coreRenderer.Color = colorOverride ? overridenColor : _tint;
    }
    
    private Vector3 _trueScale = Vector3.one;
    /// <summary>
    /// The hover offset is kept apart from TrueScale so hover animation and scale changes made
    /// elsewhere don't overwrite each other.
    /// </summary>
    private Vector3 _secondaryScaleAdd = Vector3.zero;

    public Vector3 TrueScale {
        get => _trueScale;
        set {
            
            _trueScale = value;  
            transform.localScale = _trueScale + _secondaryScaleAdd;
        }
    }

    IEnumerator ScaleTo(Vector3 targetScale, float d) {
        var t = 0f;
        while (t<d) {
            t+= Time.deltaTime;
            // Lerping from the current value with fraction t/d eases out: with d = 0.25 and a 1/60
            // s frame, the first step covers about 7% of the gap. The value is snapped to the
            // target after the loop, and the loop is skipped when d is zero.
            _secondaryScaleAdd = Vector3.Lerp(_secondaryScaleAdd, targetScale, t / d);
            transform.localScale = _trueScale + _secondaryScaleAdd;
            yield return null;
        }
        _secondaryScaleAdd = targetScale;
    }

    public virtual void StartHover() {
        if (scaleRoutine!=null) StopCoroutine(scaleRoutine);
        scaleRoutine = StartCoroutine(ScaleTo(HoveredAddScale, 0.25f));
    }

    public virtual void EndHover() {
        if (scaleRoutine!=null) StopCoroutine(scaleRoutine);
        // StartCoroutine fails on an inactive object, so an inactive renderer keeps its current
        // hover offset.
        if (gameObject.activeInHierarchy)
            scaleRoutine = StartCoroutine(ScaleTo(Vector3.zero, 0.25f));
            
    }

    IEnumerator SpawnBlink(float tempo = 0.1f, float offset = 0f) {
        blinkTransparent = false;
        while (true) {
            // BlinkSync decides transparency from tempo and offset rather than from a local timer.
            blinkTransparent = BlinkSync.Transparent(tempo, offset);
            coreRenderer.Color = blinkTransparent ? Color.clear : overridenColor;
                
            yield return null;
        }
        
    }

    public bool IsBlinking => blinkRoutine != null;
    public bool IsBlinkTransparent => blinkTransparent;

    IEnumerator NegativeBalanceBlink() {
        while (true) {
            // Alpha = 0.66 + 0.33·sin(6t), which pulses between 0.33 and 0.99 about every 1.05 s
            // while RGB stays overridenColor.
            coreRenderer.Color = new Color(overridenColor.r, overridenColor.g, overridenColor.b, 1 * (0.66f + 0.33f * Mathf.Sin(Time.time * 6)));
            yield return null;
        }
        
    }
    

    /// <summary>
    /// Every blink start and stop goes through here, so only one blink coroutine runs at a time.
    /// </summary>
    private void stopBlinkRoutines() {
        if (blinkRoutine != null) {
            blinkTransparent = false;
            StopCoroutine(blinkRoutine);
            blinkRoutine = null;
        }
        
        if (negBalanceBlinkRoutine != null) {
            StopCoroutine(negBalanceBlinkRoutine);
            negBalanceBlinkRoutine = null;
            isNegBalance = false;
            // Self-assignment reruns the Tint setter, which reapplies a steady color now that no
            // coroutine writes it.
            Tint = Tint;
            colorOverride = false;
        } 
        
        
    }

    public void StartBlinking(float tempo = 0.15f, float offset = 0f) {
        stopBlinkRoutines();
            
        blinkRoutine = StartCoroutine(SpawnBlink(tempo, offset));
    }

    public void StopBlinking() {
        stopBlinkRoutines();
        // Clearing the override before rerunning the setter returns both the sprite and
        // overridenColor to the tint.
        colorOverride = false;
        Tint = Tint;
        blinkTransparent = false;
        
    }

    protected bool isNegBalance = false;
    protected bool isLeeched = false;

    public virtual void StartNegBalance() {
        stopBlinkRoutines();
        // Any spawn blink is replaced by the pulsing-alpha blink.
        isNegBalance = true;
        negBalanceBlinkRoutine = StartCoroutine(NegativeBalanceBlink());
    }
    public virtual void StopNegBalance() {
        isNegBalance = false;
        stopBlinkRoutines();
    }

    public virtual void StartIsLeeched() {
        isLeeched = true;
    }

    public virtual void StopIsLeeched() {
        isLeeched = false;
    } 
    

    public virtual void OnPowerubGrab(Node grabber) {
        
    }

    public virtual void OnEngage(Node onNode) {
    }
    
    
    
    public virtual float FogSize => CoreRadius;

    // Visible is the toggle for turning the SpriteRenderer and the Update loop on/off
    public bool Visible {
        // Setting enabled also stops Unity calling this component's Update methods while hidden.
        get => coreRenderer.Show;
        set {
            coreRenderer.Show = value;
            enabled = value;
        }
    }

}
