/*
 * Smooth renderer for a node's core. It adds range rings, anchor orientation, an animated energy
 * size during range upgrades, blinking until the first spawn and a shake while the node is
 * leeched. Events from the unit and its fungi drive these effects, and FixedUpdate keeps the
 * leeched and negative balance effects in step with the unit. The base start is delayed by
 * SpawnTime for nodes that already have axons and were not deserialized.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SuperGrid2D;
using UnityEngine;

public class NodeCoreRenderer : SmoothRenderer<Node, CoreSprite>
{
    public const float RingSize = .3f;

    public const float UpgradeAnimationDuration = .5f;
    public const float _DestroyTime = 1f;
    /// <summary>
    /// Holds the running upgrade animation, which is stopped before a new one starts so two never
    /// write _upgradeEnergy at once.
    /// </summary>
    Coroutine upgradeAni = null;
    public bool _inUpgradeAnimation = false;
    private float _upgradeEnergy;
    public override float Z
    {
        get
        {
            // Non-leeching nodes sit at z 10. Leeching ones sit at 9 minus 1 over the energy
            // clamped to at least 1, so energy 1 gives 8 and energy 4 gives 8.75.
            if (!Unit.IsLeeching)
            {
                return 10f;
            }
            else
            {
                // This is a horrible hackfix to make low energy leeching nodes appear above chunks with high amount of leeched nodes inside
                return 9f - 1f / Mathf.Max(1, Unit.Energy);
            }
        }
    }

    public override Vector2 AxonPosition(Axon axon)
    {
        if (Unit.IsReturningToPoolOrInPool) return Unit.Position;
        if (Unit.IsAnchor) return Unit.Position;

        // Both ends include their shake offsets, so axons stay attached to shaking cores.
        Vector2 me = Unit.Position + ShakeOffset;

        // Pulling because the axon is linked from me
        if(axon.From == Unit)
        {
            Vector2 otherEnd = axon.To.Position + axon.To.SharedRenderer.ShakeOffset;
            // Steps from the center toward the other end by a fraction of the core's x scale: 0.5
            // normally and 0.45 for an anchor axon linked from this node. At scale 2, the normal
            // case lands 1 unit out.
            return me + (otherEnd - me).normalized * (axon.IsAnchor?.45f:.5f) * transform.localScale.x;
        }
        else
        {
            Vector2 otherEnd = axon.From.Position + axon.From.SharedRenderer.ShakeOffset;
            // Anchor axons linked to this node attach at 0.2, nearer the center.
            return me + (otherEnd - me).normalized * (axon.IsAnchor?.20f:.5f) * transform.localScale.x;
        }

    }

    public override float DestroyTime
    {
        get
        {
            return _DestroyTime;
        }
    }
    public override float SpawnTime
    {
        get
        {
            return .4f;
        }
    }

    public override float CoreRadius
    {
        get
        {
            // Each range level adds a 0.3 ring, so spawn scale 1, core radius 1 and range level 2
            // give 1.6.
            return SpawnScale * Unit.CoreRadius + Unit.RangeLevel * RingSize;
        }
    }
    public override float SmoothFogRadius
    {
        get
        {
            return Unit.FogRange * SpawnScale;
        }
    }
    public override float EnergySize
    {
        get
        {
            // During an upgrade animation the size comes from the animation instead of the spawn
            // scale.
            if (!_inUpgradeAnimation)
                return SpawnScale * Unit.Energy;
            else
                return _upgradeEnergy;
        }
    }


    void Awake()
    {
        Unit.OnRangeUpgraded += onRangeUpgraded;
        Unit.OnAnchorized += onAnchorized;
    }

    public override void Reset()
    {
        base.Reset();
        // Unhooks the color handler added in OnStartAfterInit, so a pooled renderer stops
        // following the old fungi.
        if (Unit.Fungi != null)
            Unit.Fungi.OnChangeColor -= onFungiChangeColor;

        _inUpgradeAnimation = false;
    }

    void onFungiChangeColor(Color color)
    {
        Tint = color;
    }

    public override void OnStartAfterInit()
    {
        coreRenderer.RangeLevel = Unit.RangeLevel;
        coreRenderer.Anchor = Unit.IsAnchor;
        if(Unit.IsAnchor) OrientAnchor();
        if (Unit.Fungi != null)
        {
            Tint = Unit.Fungi.Color;
            coreRenderer.Color = Unit.Fungi.Color;
            Unit.Fungi.OnChangeColor += onFungiChangeColor;
        }


        // Blinks until the fungi reports a spawn or a range upgrade; onEndFirstSpawnHook then
        // removes both handlers.
        if (!Unit.HasStartedPlaying)
        {
            StartBlinking();
            // wait until it spawns or upgrades
            Unit.Fungi.NodeDidSpawn += onEndFirstSpawnHook;
            Unit.Fungi.NodeDidUpgradeRange += onEndFirstSpawnHook;
        }

        // Deserialized nodes and nodes without axons start at once.
        if (Unit.WasDeserialized)
        {
            base.OnStartAfterInit();
            return;
        }

        if (Unit.Axons.Count == 0)
        {
            base.OnStartAfterInit();
        }
        else
        {
            // Otherwise the core begins at zero scale, and the base start runs after SpawnTime,
            // which is 0.4 s.
            scale = 0;
            Update();
            StartCoroutine(
                waitAndCall(SpawnTime, base.OnStartAfterInit)
            );
        }
    }

    void onEndFirstSpawnHook(Node node)
    {
        StopBlinking();
        node.Fungi.NodeDidSpawn -= onEndFirstSpawnHook;
        node.Fungi.NodeDidUpgradeRange -= onEndFirstSpawnHook;
    }

    public void onRangeUpgraded(float energyBefore, float energyAfter)
    {
        // Restarts the animation from the new starting energy.
        if (upgradeAni != null)
        {
            StopCoroutine(upgradeAni);
            upgradeAni = null;
        }
        upgradeAni = StartCoroutine(UpgradeAnimation(energyBefore, energyAfter));
        coreRenderer.RangeLevel = Unit.RangeLevel;
    }

    public void onAnchorized(BaseUnit unit)
    {
        coreRenderer.Anchor = true;
        // Anchoring replays the spawn spring from zero to full size over SpawnTime.
        scale=0f;
        sizeMeRoutine = StartCoroutine(springSizeMe(1f, SpawnTime));
        OrientAnchor();
    }

    void OrientAnchor()
    {
        if(Unit.Axons.Count > 0)
        {
            // An anchor is rotated to face along its first axon.
            transform.rotation = Quaternion.Euler(0, 0, Unit.Axons.First().Degrees);
        }
    }

    IEnumerator UpgradeAnimation(float eBefore, float eAfter)
    {
        _inUpgradeAnimation = true;
        _upgradeEnergy = Unit.Energy;
        float t = 0;
        while (t < UpgradeAnimationDuration)
        {
            t += Time.deltaTime;
            // Eases from eBefore toward the unit's current energy, read each frame, over 0.5 s.
            // Afterwards the size snaps to the energy and normal sizing resumes.
            _upgradeEnergy = Mathf.SmoothStep(eBefore, Unit.Energy, t / UpgradeAnimationDuration);
            yield return null;
        }
        _upgradeEnergy = Unit.Energy;
        _inUpgradeAnimation = false;
        upgradeAni = null;
    }



    public override void StartNegBalance()
    {
        base.StartNegBalance();
    }

    public override void StopNegBalance()
    {
        base.StopNegBalance();
    }

    public override void StartIsLeeched()
    {
        base.StartIsLeeched();
        // Stops any earlier shake so only one coroutine moves the transform.
        if (shakeRoutine != null)
        {
            StopCoroutine(shakeRoutine);
            shakeRoutine = null;
        }
        shakeRoutine = StartCoroutine(Shake());
        // Being leeched also starts the negative balance effect.
        if (!isNegBalance)
        {
            StartNegBalance();
        }
    }



    public override void StopIsLeeched()
    {
        base.StopIsLeeched();

        if (shakeRoutine != null)
        {
            StopCoroutine(shakeRoutine);
            shakeRoutine = null;
        }

        if (isNegBalance)
        {
            StopNegBalance();
        }
    }

    protected void FixedUpdate()
    {
        if (Unit.IsLeeched && !isLeeched)
        {
            StartIsLeeched();
        }
        else if (!Unit.IsLeeched && isLeeched)
        {
            StopIsLeeched();
        }

        // Anchors skip the balance check. For other nodes it runs after the leech check and
        // follows the sign of StraightBalance, so it can end the effect StartIsLeeched has just
        // begun.
        if (!Unit.IsAnchor)
        {
            if (Unit.StraightBalance < 0 && !isNegBalance)
            {
                StartNegBalance();
            }
            else if (Unit.StraightBalance >= 0 && isNegBalance)
            {
                StopNegBalance();
            }
        }


    }

    Coroutine shakeRoutine = null;  

    public override Vector2 ShakeOffset
    {
        get
        {
            return _shakeOffset;
        }
    }

    IEnumerator Shake()
    {
        // A random phase keeps leeched nodes from shaking in step with one another.
        float offset = 2 * Mathf.PI * UnityEngine.Random.value;
        float amount = 0;
        while (true)
        {
            // The amount eases toward 0.015, and each axis sums a sine and a cosine within -2 to
            // 2, so the offset reaches at most 0.03 per axis.
            amount = Mathf.Lerp(amount, 0.015f, Time.deltaTime);
            _shakeOffset = amount * new Vector2(
                Mathf.Sin(41f * Time.time + offset) + Mathf.Cos(47f * Time.time + offset),
                Mathf.Sin(51f * Time.time + offset) + Mathf.Cos(38f * Time.time + offset)
            );
            // Sets the transform directly each frame until the coroutine is stopped.
            transform.position = new Vector3(Unit.Position.x + _shakeOffset.x, Unit.Position.y + _shakeOffset.y, Z);
            yield return null;
        }
    }

    IEnumerator waitAndCall(float d, System.Action call)
    {
        yield return new WaitForSeconds(d);
        call();
    }

    public override bool UpdateVisibility(Fog fog)
    {
        if (!Unit.IsReturningToPoolOrInPool)
        {
            // The circle covers at least the node's range, or 1.25 times its energy radius if that
            // is larger.
            var newVisible = fog.IsVisible(new Circle(
                Unit.Position, Mathf.Max(Unit.Range, 1.25f * Unit.Mods.NodeEnergyToRadius(Unit.Energy))));

            Visible = newVisible;
            return newVisible;
        }


        return false;
    }
}
