using System.Collections;
using UnityEngine;

/// <summary>
/// Renders a powerup where the unit is (free, travelling on an axon or held by a node). It grows
/// in over SpawnTime, shrinks over DestroyTime, and a grab shows an axon contracting from the
/// powerup to the grabbing node.
/// </summary>
public class PowerupRenderer : UnitRenderer<Powerup, PowerupSprite> {
    public const float GrabTime = 0.5f;

    private float size;
    private Coroutine sizeRoutine;

    public override float Z => 6f;
    public override float CoreRadius => size * Unit.CoreRadius;
    public override float SmoothFogRadius => 0;
    public override float DestroyTime => 0.5f;
    public override float SpawnTime => 0.5f;

    public override void OnStartAfterInit() {
        base.OnStartAfterInit();
        size = 0;
        sizeTo(1, SpawnTime);
    }

    public override void Reset() {
        base.Reset();
        if (sizeRoutine != null) StopCoroutine(sizeRoutine);
        sizeRoutine = null;
        size = 0;
    }

    public override void SmoothVirtualDestroy() {
        sizeTo(0, DestroyTime);
    }

    /// <summary>
    /// Powerups are no blob, so they add nothing to one.
    /// </summary>
    public override float GetSmoothSizeOncePerFrame() => 0;

    public override bool UpdateVisibility(Fog fog) {
        if (!Unit.IsReturningToPoolOrInPool) {
            bool newVisible = fog.IsVisible(Unit.GetSmallShape());
            Visible = newVisible;
            return newVisible;
        }
        return false;
    }

    public override void OnPowerubGrab(Node grabber) {
        // The grab follows no spawn handle: it shows the contraction, then goes back to its pool.
        var grab = VirtualGrabAxon.Create(grabber);
        grab.GetComponent<VirtualAxonGrabRenderer>().Grab(grabber, Unit);
        grab.ReturnToPool(GrabTime);
    }

    private void sizeTo(float target, float d) {
        if (sizeRoutine != null) StopCoroutine(sizeRoutine);
        sizeRoutine = null;
        if (d <= 0 || !gameObject.activeInHierarchy) {
            size = target;
            return;
        }
        sizeRoutine = StartCoroutine(sizeMe(target, d));
    }

    private IEnumerator sizeMe(float target, float d) {
        float start = size;
        for (float t = 0; t < d; ) {
            t += Time.deltaTime;
            size = Mathf.SmoothStep(start, target, t / d);
            yield return null;
        }
        size = target;
        sizeRoutine = null;
    }

    protected virtual void Update() {
        if (Unit.IsInPool) return;
        transform.position = new Vector3(Unit.Position.x, Unit.Position.y, Z);
        TrueScale = new Vector3(size, size, 1);
    }
}

/// <summary>
/// The sprite of a powerup: holds what its renderer sets on it (drawing is inert here).
/// </summary>
public class PowerupSprite : MonoBehaviour, ISprite {
    public bool Show { get; set; } = true;
    public int RangeLevel { get; set; }
    public bool UIQueue { get; set; }
    public Color Color { get; set; } = Color.white;
    public Powerups.PowerupTypes PowerupType { get; set; }
}
