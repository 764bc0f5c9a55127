/*
 * Models a directed link between two nodes that pumps energy from its From node to its To node on
 * each physics step and carries powerups along its length in ordered slots. SetFrom and SetTo hook
 * each node's WillReturnToPool event, so losing either endpoint smoothly destroys the link.
 * CalcLength needs both endpoints and turns their distance into slot capacity. Saving writes only
 * the endpoint keys, which are resolved back into nodes in FinalizeDeserialization.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Util;

public class Axon : BaseUnit
{
    public const float MaxLength = 12;

    protected bool HasFromTo; // This is required because from/to can be null if destroyed.

    protected Node _from;
    private void Awake()
    {
        SharedRenderer = GetComponent<AxonRenderer>();
    }

    public override int Energy => 0;
    
    /// <summary>
    /// Runs once the axon is back in the pool. Clearing HasFromTo makes Position fall back to the
    /// stored _position until new endpoints are set.
    /// </summary>
    protected override void Reset()
    {
        base.Reset();
        _from = null;
        _to = null;
        HasFromTo = false;
    }

    public override void OnStart()
    {
        base.OnStart();
        if (SharedRenderer != null)
            AnchorUtil.SetAffectedAnchorBalances(this);
        CalcLength();
    }
    
    public virtual bool IsVirtual => false;

    public override UnitTypes UnitType => UnitTypes.Axon;

    public int TravelLength { get; protected set; }
    
    public virtual float AxonLength { get; protected set; }

    /// <summary>
    /// TravelLength counts whole world units, never fewer than one, scaled by TravelUnitsPerUnit.
    /// With TravelUnitsPerUnit 10, endpoints 3.7 apart give floor(3.7) = 3, so 30. Endpoints 0.4
    /// apart are raised to 1, giving 10, and a missing endpoint (length 0) also gives 10.
    /// </summary>
    protected virtual void CalcLength()
    {
        if (_from != null && _to != null)
        {
            AxonLength = Vector2.Distance(_from.Position, _to.Position);
        } 
        else  
        {
            Debug.LogWarning("CalcLength on axon with from or to null");
            AxonLength = 0;
        }
        
        TravelLength = Mathf.FloorToInt(Mathf.Max(1, AxonLength)) * mods.TravelUnitsPerUnit;
        
    }

    public override SuperGrid2D.IConvex2D GetSmallShape()
    {
        return new SuperGrid2D.Line(From.Position, To.Position);
    }
    
    /// <summary>
    /// Builds a bar across the To end, perpendicular to the axon and 2 * AnchorTHalfSize long. For
    /// example, From (0,0) and To (4,0) give dir (1,0) and norm (0,1), so the bar runs from (4,-h)
    /// to (4,h), where h = AnchorTHalfSize.
    /// </summary>
    public override SuperGrid2D.IConvex2D GetTShape()
    {
        var dir = (To.Position - From.Position).normalized;
        var norm = new Vector2(-dir.y, dir.x);
        var start = To.Position - norm * GameConstants.AnchorTHalfSize;
        var end = To.Position + norm * GameConstants.AnchorTHalfSize;
        return new SuperGrid2D.Line(start, end);
    }
    
    public Vector2 AxonMiddle => HasFromTo == false ? _position : 0.5f * (_from.Position + _to.Position);
    public override Vector2 Position
    {
        get => AxonMiddle;
        set { }
    } // Axons cannot be moved, so setting Position does nothing.
    public override bool IsBurstingAndTransporting => false;
    /// <summary>
    /// Kept in slot order: index 0 may travel the full TravelLength, and each later index stops
    /// TravelUnitsPerUnit sooner (see TravelAlong).
    /// </summary>
    public List<Powerup> TravellingPowerups = new List<Powerup>();

    /// <summary>
    /// Moves the destroy hook from the old To node to the new one, so only the current endpoint's
    /// removal destroys this axon. HasFromTo becomes true even when null is passed.
    /// </summary>
    public void SetTo(Node to)
    {
        if (_to != null)
            _to.WillReturnToPool -= onToWillDestroy;
        _to = to;
        if (_to != null)
        {
            _to.WillReturnToPool += onToWillDestroy;
            _to.CalcBalance();
        }
        HasFromTo = true;
    }
    
    public void SetFrom(Node from)
    {
        if (_from != null)
            _from.WillReturnToPool -= onFromWillDestroy;
        if (from == null)
            Debug.LogWarning("AxonSet from is null");
        _from = from;
        if (_from != null)
        {
            _from.WillReturnToPool += onFromWillDestroy;
            _from.CalcBalance();
        }
        HasFromTo = true;
    }

    public Node From => _from;
    
    public Node To => _to;

    protected Node _to;

    /// <summary>
    /// Either endpoint leaving destroys the axon, unless the axon is already returning, which keeps
    /// SmoothDestroy from being requested twice.
    /// </summary>
    private void onFromWillDestroy(BaseUnit unit)
    {
        if(!IsReturningToPoolOrInPool)
            SmoothDestroy();
    }

    private void onToWillDestroy(BaseUnit unit)
    {
        if(!IsReturningToPoolOrInPool)
            SmoothDestroy();
    }

    public bool IsLinked => From != null && To != null;

    public override bool IsAnchor => IsLinked && (To.IsAnchor || From.IsAnchor);

    public virtual void ValidateAnchors()
    {
        if (_from != null && _from.IsAnchor)
            _from.ValidateAnchors();
        if (_to != null && _to.IsAnchor)
            _to.ValidateAnchors();
    }

    public override bool IsLinkedTo(Node node, out Axon linkedAxon)
    {
        var linked = To == node || From == node;
        linkedAxon = linked ? this : null;
        return linked;
    }

    public virtual void Detach()
    {
        SmoothDestroy();
    }

    public override void OnStartHover()
    {
        SharedRenderer?.StartHover();
    }

    public override void OnEndHover()
    {
        SharedRenderer?.EndHover();
    }

    /// <summary>
    /// Gives the angle from node to the opposite endpoint. Any node other than To, even one not on
    /// this axon, is treated as From.
    /// </summary>
    public float WrappedAngle(Node node)
    {
        if (To == node)
            return Util.Math.WrapRadians(Mathf.Atan2(From.Position.y - node.Position.y, From.Position.x - node.Position.x));
        else
            return Util.Math.WrapRadians(Mathf.Atan2(To.Position.y - node.Position.y, To.Position.x - node.Position.x));
    }
    
    public float UnwrappedAngle(Node node)
    {
        if (To == node)
            return Mathf.Atan2(From.Position.y - node.Position.y, From.Position.x - node.Position.x);
        else
            return Mathf.Atan2(To.Position.y - node.Position.y, To.Position.x - node.Position.x);
    }

    /// <summary>
    /// Gives the direction from To toward From in degrees, and 0 when unlinked. For example, From
    /// (0,1) and To (0,0) give 90.
    /// </summary>
    public float Degrees
    {
        get
        {
            if (!IsLinked)
                return 0;
            return Mathf.Rad2Deg * Mathf.Atan2(From.Position.y - To.Position.y, From.Position.x - To.Position.x);
        }
    }
    
    /// <summary>
    /// Uses Atan of the slope, so the result lies in -π/2 to π/2 and opposite directions match.
    /// Toward (1,1) and toward (-1,-1) both give π/4.
    /// </summary>
    public float UnsignedAngle(Node node)
    {
        if (To == node)
            return Mathf.Atan((From.Position.y - node.Position.y) / (From.Position.x - node.Position.x));
        else
            return Mathf.Atan((To.Position.y - node.Position.y) / (To.Position.x - node.Position.x));
    }

    /// <summary>
    /// The base call fires WillReturnToPool first. The anchor checks still see both endpoints,
    /// because Reset clears them only after the return completes.
    /// </summary>
    protected override void OnWillReturnToPool()
    {
        base.OnWillReturnToPool();
        From.RemoveAxon(this);
        To.RemoveAxon(this);
        if (IsAnchor)
            ValidateAnchors();
        if (SharedRenderer != null)
            AnchorUtil.SetAffectedAnchorBalances(this);
    }

    /// <summary>
    /// The From node sends energy at one rate, picked in priority order: burst rate, then leech
    /// rate, then the low rate when its energy is below DieOffEnergy, then the normal rate.
    /// IsTransporting is true only if some energy moved; a frozen or full end, or a zero rate,
    /// makes it false.
    /// </summary>
    public override void FixedUpdate()
    {
        if (Mods.NoPhysics)
            return;
        if (IsReturningToPoolOrInPool)
            return;
        
        IsTransporting = From.SendEnergy(From.IsBursting
            ? From.BurstRate
            : From.IsLeeching
                ? mods.LeechRate(From)
                : From.Energy < mods.DieOffEnergy
                    ? mods.UnderEnergyTransferRate
                    : mods.TransferRate(From), To) > 0;
    }

    public virtual bool IsTransporting { get; private set; } = true;

    /// <summary>
    /// To is cached because SetTo overwrites it before SetFrom runs. Going through the setters
    /// moves the destroy hooks with the swapped ends.
    /// </summary>
    public virtual void Invert()
    {
        var cache = To;
        SetTo(From);
        SetFrom(cache);
        if (SharedRenderer != null)
            AnchorUtil.SetAffectedAnchorBalances(this);
        TravellingPowerups.Reverse();
        OnInvert?.Invoke();
    }

    public bool CanInvert => !From.IsLeeching && IsAnchor == false;
    public Action OnInvert;
    
    protected Fungi fungi;
    public virtual Fungi Fungi => fungi;

    public virtual void BindToFungi(Fungi fungi)
    {
        this.fungi = fungi;
    }

    public void AddPowerup(Powerup powerup)
    {
        TravellingPowerups.Add(powerup);
    }
    
    public void RemovePowerup(Powerup powerup)
    {
        TravellingPowerups.Remove(powerup);
    }

    /// <summary>
    /// Capacity is whole units minus one: with TravelLength 30 and 10 units per unit, 30 / 10 - 1 =
    /// 2, so a third new powerup is refused while one already aboard passes. The last check needs
    /// the least advanced powerup to have moved at least one unit. An empty list gives
    /// Int32.MaxValue, which passes.
    /// </summary>
    public bool CanCarryPowerup(Powerup powerup)
    {
        if (IsReturningToPoolOrInPool)
            return false;
        if (IsAnchor)
            return false;
        if (TravellingPowerups.Count != 0)
        {
            if (TravellingPowerups.Count >= TravelLength / mods.TravelUnitsPerUnit - 1 && !TravellingPowerups.Contains(powerup))
                return false;
        }

        return MinTravel >= mods.TravelUnitsPerUnit;
    }

    public int MinTravel
    {
        get
        {
            var min = Int32.MaxValue;
            foreach (var pu in TravellingPowerups)
                min = Mathf.Min(pu.CurrentTravel, min);
            return min;
        }
    }

    /// <summary>
    /// The result is current travel plus speed, capped by slot; while bursting, the speed comes
    /// from the From node's energy and the length. The cap loses one unit per slot ahead, plus one
    /// more when To holds a powerup. For example, index 1 of 30 caps at 20, or 10 when To is
    /// holding, so travel 15 at speed 8 gives 20 or 10.
    /// </summary>
    public int TravelAlong(Powerup powerup)
    {
        var ind = TravellingPowerups.IndexOf(powerup);
        if (ind == -1)
        {
            Debug.LogError("GetTravel on axon that is not carrying powerup");
            return 0;
        }

        if (To.IsHoldingPowerup)
            ind++;

        return Mathf.Min(TravelLength - ind * mods.TravelUnitsPerUnit, powerup.CurrentTravel +
                                                                       (From.IsBursting
                                                                           ? mods.PowerupBurstTravelSpeed(From.Energy,
                                                                               TravelLength)
                                                                           : mods.PowerupTravelSpeed));
    }

    #region Saving
    
    public override void Serialize(BinaryWriter writer)
    {
        writer.Write(From.Key);
        writer.Write(To.Key);
    }

    private int pendingFrom;
    private int pendingTo;
    
    public override void Deserialize(BinaryReader reader)
    {
        pendingFrom = reader.ReadInt32();
        pendingTo = reader.ReadInt32();
    }

    /// <summary>
    /// Endpoints are set before CalcLength because it needs both; the axon then registers with each
    /// node.
    /// </summary>
    public override void FinalizeDeserialization(UnitManager unitManager)
    {
        base.FinalizeDeserialization(unitManager);
        var from = unitManager.GetUnregisteredEnergyUnit(pendingFrom) as Node;
        var to = unitManager.GetUnregisteredEnergyUnit(pendingTo) as Node;
        if (from == null || to == null)
            Debug.LogError("Error finalizing axon, from or to was not present in unregistered collection");
        
        SetFrom(from);
        SetTo(to);

        CalcLength();

        from.AddAxon(this);
        to.AddAxon(this);
    }

    #endregion
}
