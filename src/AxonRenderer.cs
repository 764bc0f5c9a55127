/*
 * Draws a link between two nodes as a stretched, rotated sprite centred between the nodes' axon
 * attachment points. It also animates the sprite growing on spawn, shrinking on destroy and
 * regaining sharpness after an inversion. Each frame, Update places the sprite through
 * UpdatePosAndTransport. That step is skipped while springRoutine runs, because expand and
 * contract place the sprite themselves through AxonPos. OnStartAfterInit subscribes to the fungi
 * colour change and to the unit's invert event, and Reset removes both, so the two methods must
 * stay paired when a renderer is reset and started again.
 */
using System.Collections;
using UnityEngine;

public class AxonRenderer : SmoothRenderer<Axon, AxonSprite> 
{
    /// <summary>
    /// Duration of the coroutine started by InvertAnimation.
    /// </summary>
    public const float InvertAnimationDuration = 0.33f;
    public const float SpawnAnimationDuration = .4f;

    /// <summary>
    /// Grows by transportVelocity each frame while neither end is frozen, is passed to the sprite,
    /// and is eased back to 0 while the unit is an anchor.
    /// </summary>
    float transportOffset = 0;
    float transportVelocity = 0;
    float currentAnchor = 0;
    bool wasAnchor = false;
    /// <summary>
    /// Endpoint distance from the last UpdatePosAndTransport; it sets both the triangle count and
    /// the sprite length.
    /// </summary>
    float lastCalculatedDist = 0;

    protected bool needsPositionSet = true;

    /// <summary>
    /// Holds at most one invert animation; InvertAnimation stops any running one before starting
    /// another.
    /// </summary>
    Coroutine invertRoutine = null;
    /// <summary>
    /// When true, AxonPos and UpdatePosAndTransport set the scale to zero, so the sprite collapses
    /// without changing Visible.
    /// </summary>
    bool hidden = false;

    public override float Z => 8;

    public override float DestroyTime => 0.5f;

    public override float SpawnTime => 0.5f;

    public override float CoreRadius => 1;

    public override float EnergySize => 0;

    public override float SmoothFogRadius => 0;

    public AxonSprite AxonSprite => coreRenderer;

    public float SmoothMinTriangles { get; set; }
    
    /// <summary>
    /// Holds the running expand or contract coroutine; while it is non-null, UpdatePosAndTransport
    /// returns early so the two do not both place the sprite.
    /// </summary>
    protected Coroutine springRoutine = null;
    
    public override Vector3 HoveredAddScale => new Vector3(0.33f, 0, 1);

    public override float GetSmoothSizeOncePerFrame() => 0;

    public override void Reset()
    {
        base.Reset();
        if (Unit.Fungi != null)
            Unit.Fungi.OnChangeColor -= onFungiColorChange;
        Unit.OnInvert -= InvertAnimation;
        transportOffset = 0;
        transportVelocity = 0;
        currentAnchor = 0;
        wasAnchor = false;
        hidden = false;
    }

    /// <summary>
    /// 1 only when the unit is linked and its To node is an anchor, otherwise 0; an unlinked unit
    /// gives 0 even if To is an anchor.
    /// </summary>
    float AnchorTarget => Unit.IsLinked ? Unit.To.IsAnchor ? 1 : 0 : 0;

    void onFungiColorChange (Color color)
    {
        Tint = color;
    }

    public override void OnStartAfterInit()
    {
        base.OnStartAfterInit();
        if (Unit.Fungi != null)
        {
            Tint = Unit.Fungi.Color;
            Unit.Fungi.OnChangeColor += onFungiColorChange;
        }
        Unit.OnInvert += InvertAnimation;
        // The link grows out of From, unless From is leeching, in which case it grows out of To.
        InitSpawnAnimation(Unit.From.IsLeeching ? Unit.To : Unit.From);
        // Starting at the target avoids a visible blend from 0 on the first frames.
        currentAnchor = AnchorTarget;
    }
    
    public override void SmoothVirtualDestroy()
    {
        base.SmoothVirtualDestroy();

        if (springRoutine != null)
        {
            StopCoroutine(springRoutine);
            springRoutine = null;
        }
        // Endpoints are captured once at call time, so the shrink does not follow nodes that move
        // afterwards; the From end slides onto the To end.
        springRoutine = StartCoroutine(contract(Unit.From.SharedRenderer.AxonPosition(Unit), Unit.To.SharedRenderer.AxonPosition(Unit), DestroyTime));
    }

    public void InitSpawnAnimation (Node origin)
    {
        // Runs a regular frame update before expand is assigned to springRoutine, so the usual
        // positioning path runs once unless a spring animation is already pending.
        Update();
        // reversed is true when growth starts at To; expand then keeps To fixed and extends the
        // other end toward From.
        springRoutine = StartCoroutine(expand(origin, Unit.To == origin, SpawnTime));
    }

    protected override void Update()
    {
        if (Unit.IsReturningToPoolOrInPool)
            return;
        if (Visible)
        {
            UpdatePosAndTransport();
        }
        // Runs even while invisible, so the anchor blend keeps tracking its target off screen.
        DoAnchor();
    }

    protected virtual void DoAnchor()
    {
        // Used as a Lerp factor, this gives exponential easing; at 60 fps it is about 0.083,
        // closing roughly 8% of the gap each frame.
        float xferSpeed = Time.deltaTime * 5;
        currentAnchor = Mathf.Lerp(currentAnchor, AnchorTarget, xferSpeed);
        coreRenderer.Anchor = currentAnchor;
        if (Unit.IsAnchor)
        {
            transportOffset = Mathf.Lerp(transportOffset, 0, xferSpeed);
            wasAnchor = true;
        }
    }

    public virtual void UpdatePosAndTransport()
    {
        if (!Unit.IsLinked) return;
        if (springRoutine != null)
            return;
        lastCalculatedDist = AxonPos(Unit.From.SharedRenderer.AxonPosition(Unit), Unit.To.SharedRenderer.AxonPosition(Unit));

        // Eases the minimum triangle count toward 2 for anchors and 1 otherwise.
        SmoothMinTriangles = Mathf.Lerp(SmoothMinTriangles, Unit.IsAnchor ? 2 : 1, Time.deltaTime * 5);
        // Longer links get more triangles: with a distance of 3 and AxonScaleMul 1 this gives 6,
        // while a distance of 0.2 falls back to the eased minimum.
        coreRenderer.Triangles = Mathf.Max(SmoothMinTriangles, lastCalculatedDist * 2) / ViewportController.Instance.AxonScaleMul;

        // Seconds needed to cross the link: TravelLength divided by a per-step speed gives fixed
        // steps, times fixedDeltaTime. Bursting uses the burst speed, and leeching halves the
        // normal time. Example: length 50, speed 1 and fixedDeltaTime 0.02 give 1 second.
        float waitUntilTransport = Time.fixedDeltaTime * 
            (Unit.From.IsBursting ? 
            Unit.TravelLength / Unit.Mods.PowerupBurstTravelSpeed(Unit.From.Energy, Unit.TravelLength) :
            (Unit.From.IsLeeching ? .5f : 1) * (Unit.TravelLength / Unit.Mods.PowerupTravelSpeed));

        // Capping the divisor at 1 limits the offset to 1 unit per second: a wait of 2.5 s gives
        // 0.4/s, and a wait of 0.5 s gives 1/s.
        transportVelocity = Unit.IsTransporting ? 1 / Mathf.Max(waitUntilTransport, 1) : 0;

        if (!Unit.To.Frozen && !Unit.From.Frozen)
        {
            transportOffset += transportVelocity * Time.deltaTime;
        }

        TrueScale = hidden ? Vector3.zero : new Vector3(ViewportController.Instance.AxonScaleMul * 0.5f, lastCalculatedDist, 1);
        coreRenderer.TransportOffset = transportOffset;
        // Sharpness is forced to 1 every frame; a running invert coroutine resumes after Update
        // and overwrites it for that frame.
        coreRenderer.Transporting = 1;
        coreRenderer.Sharpness = 1;
    }

    protected virtual void FixedUpdate()
    {
        if (Unit.IsReturningToPoolOrInPool) return;

        // Start and Stop run only when the To node's leech state differs from this renderer's, so
        // each runs once per transition.
        if (Unit.To.IsLeeched && !isLeeched)
        {
            StartIsLeeched();
        }
        else if (!Unit.To.IsLeeched && isLeeched)
        {
            StopIsLeeched();
        }
    }

    /// <summary>
    /// Being leeched is shown through the renderer's negative-balance display.
    /// </summary>
    public override void StartIsLeeched()
    {
        StartNegBalance();
    }

    public override void StopIsLeeched()
    {
        StopNegBalance();
    }

    /// <summary>
    /// Centres the sprite between the points and turns its local y axis toward toPos. From (0,0) to
    /// (0,2): atan2 gives 90°, minus 90 gives 0, the centre is (0,1) and the returned length is 2.
    /// </summary>
    float AxonPos(Vector2 fromPos, Vector2 toPos)
    {
        float length = Vector2.Distance(fromPos, toPos);
        // The sprite's long axis is its local y axis, so 90° is subtracted from the x-axis angle.
        float angle = 180 / Mathf.PI * Mathf.Atan2(toPos.y - fromPos.y, toPos.x - fromPos.x) - 90;
        Vector3 pos = 0.5f * (fromPos + toPos);
        pos.z = Z;
        transform.SetPositionAndRotation(pos, Quaternion.AngleAxis(angle, Vector3.forward));
        TrueScale = hidden ? Vector3.zero : new Vector3(ViewportController.Instance.AxonScaleMul * 0.5f, length, 1);

        return length;
    }

    public void InvertAnimation ()
    {
        if (invertRoutine != null)
        {
            StopCoroutine(invertRoutine);
            invertRoutine = null;
        }
        invertRoutine = StartCoroutine(invert(InvertAnimationDuration));
    }

    private IEnumerator invert (float d)
    {
        float t = 0;
        while (t < d)
        {
            t += Time.deltaTime;
            // t/d runs from 0 to 1 over d seconds, but the last frame can push t past d.
            coreRenderer.Sharpness = 1 - Util.Math.UintPow(1 - t / d, 2);
            yield return null;
        }
        // Sets an exact final value, since the loop may stop with t beyond d.
        coreRenderer.Sharpness = 1;
        invertRoutine = null;
    }

    public void Show ()
    {
        hidden = false;
    }

    public void Hide ()
    {
        hidden = true;
    }

    /// <summary>
    /// Quadratic ease-in: 0.5 maps to 0.25, so spring motion starts slowly and speeds up toward the
    /// end.
    /// </summary>
    public static float AxonSpringT (float t)
    {
        return t * t;
    }
    
    protected IEnumerator contract(Vector2 from, Vector2 to, float d)
    {
        float t = 0;
        while (t < d)
        {
            t += Time.deltaTime;
            float st = AxonSpringT(t / d);
            AxonPos(Vector2.Lerp(from, to, st), to);
            // Sharpness fades out as the link shrinks; Vector2.Lerp clamps st, so the endpoint
            // stops at to.
            coreRenderer.Sharpness = 1 - st;
            yield return null;
        }
        // Clearing this lets UpdatePosAndTransport take over placement again.
        springRoutine = null;
    }

    /// <summary>
    /// Unlike contract, this re-reads the node positions every frame, so the growing link follows
    /// nodes that move; Sharpness rises with the growth.
    /// </summary>
    protected IEnumerator expand(Node origin, bool reversed, float d)
    {
        float t = 0;
        while (t < d)
        {
            t += Time.deltaTime;
            float st = AxonSpringT(t / d);

            if (reversed)
            {
                // Reversed: the origin (To) end stays put and the moving end travels toward From.
                AxonPos(Vector2.Lerp(origin.SharedRenderer.AxonPosition(Unit), Unit.From.SharedRenderer.AxonPosition(Unit), st), origin.SharedRenderer.AxonPosition(Unit));
            }
            else
            {
                AxonPos(origin.SharedRenderer.AxonPosition(Unit), Vector2.Lerp(origin.SharedRenderer.AxonPosition(Unit), Unit.To.SharedRenderer.AxonPosition(Unit), st));
            }
            
            coreRenderer.Sharpness = st;
            yield return null;
        }
        springRoutine = null;
    }

    /// <summary>
    /// Turns off the base size spring: the routine clears its handle and ends after one frame.
    /// </summary>
    protected override IEnumerator springSizeMe(float target, float d)
    {
        sizeMeRoutine = null;
        yield return null;
    }

    public override bool UpdateVisibility(Fog fog)
    {
        if (!Unit.IsReturningToPoolOrInPool)
        {
            // Visibility is a fog test on the unit's small shape; pooled units report false and
            // leave Visible unchanged.
            bool nextVisible = fog.IsVisible(Unit.GetSmallShape());
            Visible = nextVisible;
            return nextVisible;
        }
        return false;
    }
}
