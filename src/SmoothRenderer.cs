using System.Collections;
using UnityEngine;

/// <summary>
/// A unit renderer that grows its unit in over SpawnTime, shrinks it over DestroyTime and keeps
/// the transform on the unit's position plus shake. SpawnScale (0 to 1) scales the radii and
/// energy the renderer reports.
/// </summary>
public abstract class SmoothRenderer<UnitType, CoreRendererType> : UnitRenderer<UnitType, CoreRendererType> where UnitType : BaseUnit where CoreRendererType : ISprite {
    protected float scale;
    protected Coroutine sizeMeRoutine;
    protected Vector2 _shakeOffset;
    private float smoothSize;
    private int smoothSizeFrame = -1;

    public float SpawnScale {
        get => scale;
        set => scale = value;
    }

    public override void OnStartAfterInit() {
        base.OnStartAfterInit();
        scale = 0;
        startSizeMe(1, SpawnTime);
    }

    public override void Reset() {
        base.Reset();
        if (sizeMeRoutine != null) StopCoroutine(sizeMeRoutine);
        sizeMeRoutine = null;
        scale = 0;
        smoothSize = 0;
        _shakeOffset = Vector2.zero;
    }

    public override void SmoothVirtualDestroy() {
        startSizeMe(0, DestroyTime);
    }

    /// <summary>
    /// EnergySize eased towards, computed once a frame however many blobs ask.
    /// </summary>
    public override float GetSmoothSizeOncePerFrame() {
        if (smoothSizeFrame != Time.frameCount) {
            smoothSizeFrame = Time.frameCount;
            smoothSize = Mathf.Lerp(smoothSize, EnergySize, Mathf.Min(1, 10 * Time.deltaTime));
        }
        return smoothSize;
    }

    private void startSizeMe(float target, float d) {
        if (sizeMeRoutine != null) StopCoroutine(sizeMeRoutine);
        sizeMeRoutine = null;
        if (d <= 0 || !gameObject.activeInHierarchy) {
            scale = target;
            return;
        }
        sizeMeRoutine = StartCoroutine(springSizeMe(target, d));
    }

    protected virtual IEnumerator springSizeMe(float target, float d) {
        float start = scale;
        for (float t = 0; t < d; ) {
            t += Time.deltaTime;
            scale = Mathf.SmoothStep(start, target, t / d);
            yield return null;
        }
        scale = target;
        sizeMeRoutine = null;
    }

    protected virtual void Update() {
        if (Unit.IsInPool) return;
        transform.position = new Vector3(Unit.Position.x + _shakeOffset.x, Unit.Position.y + _shakeOffset.y, Z);
        float d = 2 * CoreRadius;
        TrueScale = new Vector3(d, d, 1);
    }
}
