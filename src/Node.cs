/*
 * Models one node of a player's fungus network: it holds energy, links to other nodes through
 * Axons, and can burst, become an anchor, leech from another unit, upgrade its range and hold or
 * engage powerups. Axon changes feed CalcBalance, whose Balance and StraightBalance summarise the
 * net flow over the node's links. A leech target is watched through its WillReturnToPool event, so
 * Reset and leechingFromUnitWillDestroy must detach that handler. Deserialize only records the
 * leech target's key, and FinalizeDeserialization resolves it through the UnitManager in a later
 * pass.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;


public class Node : EnergyUnit, IEngagedPowerup
{
    public Action<float, float> OnRangeUpgraded;

    public Action WillReceiveBurst;
    public Action WillStopReceiveBurst;
    public List<Axon> Axons { get; protected set; } = new List<Axon>();

    public Action<Node, Node> DidSpawn;
    /// <summary>
    /// Anchors use a fixed radius of 2.5; other nodes map energy to a radius and clamp it into
    /// 0.5..1.
    /// </summary>
    public override float CoreRadius => !IsAnchor ? Mathf.Clamp(mods.NodeEnergyToRadius(_pureEnergy), 0.5f, 1f) : 2.5f;
    
	private bool _isAnchor = false;

    private bool _alwaysOnTop;
    
    private bool _isSpawning = false;

	private bool isSpawningPowerup = false;
    
    /// <summary>
    /// Energy returns this value instead of the stored energy while SetSpawningFrom is in effect.
    /// </summary>
    private int virtualEnergy = 0;

	protected Fungi fungi;
	

    /// <summary>
    /// Filled by Deserialize and consumed by FinalizeDeserialization, because the leech target is
    /// looked up by key only after reading finishes.
    /// </summary>
    private bool pendingIsLeeching = false;
    private int pendingLeechingFrom;
    
    public virtual bool IsSpawning => _isSpawning;
    public virtual bool IsSpawningWithPowerup => isSpawningPowerup;
    
    
    /// <summary>
    /// A node not yet bound to a fungi counts as started.
    /// </summary>
    public override bool HasStartedPlaying => fungi == null || fungi.HasSpawnedNodesOrIsLocal;
    
    public float Range => mods.EnergyToDistance(_pureEnergy, RangeLevel);
	public float LongRange => mods.EnergyToLongDistance(_pureEnergy, RangeLevel);
	
	public float CappedRange => mods.EnergyToDistance(_pureEnergy, RangeLevel);
	
	/// <summary>
	/// The energy argument is constant, so FogRange changes only with RangeLevel.
	/// </summary>
	public float FogRange => 5 + mods.EnergyToDistance(999999, RangeLevel);
	
	public float KnowledgeRange => 2f * FogRange;
	
	public int RangeUpgradeCost => mods.RangeUpgradeCost(RangeLevel);
	public int RangeLevel { get; private set; } = 0;
	
	public override BaseUnit.UnitTypes UnitType => UnitTypes.Node;
	
	/// <summary>
	/// Strictly greater than the maximum: with MaxNodeEnergy 100, a node at 100 is not full but one
	/// at 101 is. Returns false while mods is unset.
	/// </summary>
	public override bool IsFull => mods != null && _pureEnergy > mods.MaxNodeEnergy;

	/// <summary>
	/// CanAnchor uses this to check whether the source node can absorb this node's whole energy
	/// without going over the maximum.
	/// </summary>
	public bool IsFullWhen(int extraEnergy) => mods != null && _pureEnergy + extraEnergy > mods.MaxNodeEnergy;

	public override float StarValue => fungi.StarValue;

	public override bool IsAnchor => _isAnchor;
    public override bool Frozen => IsAnchor;

    /// <summary>
    /// A pooled node holds nothing; otherwise the slot must be empty or already hold this same
    /// powerup.
    /// </summary>
    public bool CanHoldPowerup(Powerup powerup) => !IsReturningToPoolOrInPool && (!IsHoldingPowerup || HoldingPowerup == powerup);
    
    public Powerup HoldingPowerup { get; set; } = null;
    public Powerup EngagedPowerup { get; set; } = null;
    
    /// <summary>
    /// Clears at most one slot, checking the held slot before the engaged one.
    /// </summary>
    public void RemovePowerup(Powerup powerup)
    {
        if(HoldingPowerup == powerup)
            HoldingPowerup = null;
        else if(EngagedPowerup == powerup)
            EngagedPowerup = null;
    }

    /// <summary>
    /// Engaged powerups go to the engaged slot and any other state goes to the held slot.
    /// </summary>
    public void SetPowerup(Powerup powerup)
    {
        if(powerup.State == Powerup.PowerupState.Engaged)
            EngagedPowerup = powerup;
        else
            HoldingPowerup = powerup;
    }

    public bool IsHoldingPowerup => HoldingPowerup != null;

    public bool IsEngagingPowerup => EngagedPowerup != null;

    /// <summary>
    /// Reports None unless the held powerup is in the Arrived state.
    /// </summary>
    public Powerups.PowerupTypes HoldingPowerupType => IsHoldingPowerup && HoldingPowerup.State == Powerup.PowerupState.Arrived ? HoldingPowerup.PowerupType : Powerups.PowerupTypes.None;
    
    public Powerups.PowerupTypes EngagedPowerupType => IsEngagingPowerup && EngagedPowerup.State == Powerup.PowerupState.Engaged ? EngagedPowerup.PowerupType : Powerups.PowerupTypes.None;
    
    public int LeechingFromEnergy => LeechingFrom != null ? LeechingFrom.Energy : 0;

    /// <summary>
    /// The handler is detached before base.Reset while LeechingFrom still points at the target, so
    /// a pooled node is not called back by its old target.
    /// </summary>
    protected override void Reset()
    {
        if(IsLeeching)
            LeechingFrom.WillReturnToPool -= leechingFromUnitWillDestroy;
        
        base.Reset();
        
        WillReceiveBurst = null;
        WillStopReceiveBurst = null;
        Axons.Clear();
        IsBursting = false;
        
        fungi = null;
        RangeLevel = 0;

        virtualEnergy = 0;
        
        pendingIsLeeching = false;
        pendingLeechingFrom = -1;
        
        StraightBalance = 0;
        Balance = 0;

        _isSpawning = false;
        _isAnchor = false;
        
        mods = null;
        
        HoldingPowerup = null;
        EngagedPowerup = null;
    }

    private void Awake()
    {
	    SharedRenderer = GetComponent<NodeCoreRenderer>();
    }

    /// <summary>
    /// Duplicate axons are ignored, and each real change triggers a full balance recalculation.
    /// </summary>
    public void AddAxon(Axon axon)
    {
	    if(Axons.Contains(axon))
		    return;
	    
        Axons.Add(axon);
        CalcBalance();
    }

    public void RemoveAxon(Axon axon)
    {
	    if(!Axons.Contains(axon))
		    return;
	    
        Axons.Remove(axon);
        CalcBalance();
    }

    /// <summary>
    /// True when any incoming axon starts at a bursting node.
    /// </summary>
    public bool IsReceivingBurst
    {
        get
        {
            foreach (var axon in Axons)
            {
                if(axon.To == this && axon.From.IsBursting)
                    return true;
            }
            return false;
        }
    }

    public override int CategoryKey
    {
        get
        {
            if (fungi == null)
            {
                Debug.LogError("FUNGI IS NULL CATERGORYKEY,  inPool: " + IsReturningToPoolOrInPool);
            }
            // The category key is the fungi key shifted up by one.
            return fungi.Key + 1;
        }
    }

    /// <summary>
    /// Energy must be strictly above the cost, so some energy always remains: with a cost of 10, a
    /// node at 10 cannot upgrade and a node at 11 ends with 1.
    /// </summary>
    public bool CanUpgradeRange => !IsLeeched && !IsLeeching && _pureEnergy > RangeUpgradeCost && RangeLevel < mods.RangeUpgradeMaxLevel;

    /// <summary>
    /// Returns the first axon that touches the given node in either direction.
    /// </summary>
    public override bool IsLinkedTo(Node node, out Axon linkedAxon)
    {
        linkedAxon = null;
        foreach (var axon in Axons)
        {
            if (axon.To == node || axon.From == node)
            {
                linkedAxon = axon;
                return true;
            }
        }
        return false;
    }

    public bool CanBurst => mods.Burst && !IsAnchor && !IsLeeching && !IsHoldingPowerup && !IsLeeched && HasRealOutAxons;

    public override bool IsBurstingAndTransporting => IsBursting && HasRealOutAxons;

    /// <summary>
    /// Requires exactly one axon, and it must be incoming. Its source must not be leeching and must
    /// stay within MaxNodeEnergy after receiving this node's current energy.
    /// </summary>
    public bool CanAnchor => mods.Anchor && !IsBursting && !IsLeeching && !IsLeeched && !IsHoldingPowerup && Axons.Count == 1 && Axons[0].To == this && !Axons[0].From.IsLeeching && !Axons[0].From.IsFullWhen(_pureEnergy);
    
    public bool ModsHaveAnchor => mods.Anchor;
    
    public bool DisplayAnchorAtOrAnchorButton => CanAnchor;

    /// <summary>
    /// Unlike MakeAnchor, this skips all checks and moves no energy.
    /// </summary>
    public void MakeSecondaryAnchor()
    {
	    _pureEnergy = 0;
	    IsBursting = false;
	    _isAnchor = true;
    }

    
    /// <summary>
    /// Moves the caller-supplied energy to the single source node and zeroes this node. The anchor
    /// flag is set before the recalculation loop, so the source's CalcBalance already treats the
    /// axon into this node as leading to an anchor and leaves it out.
    /// </summary>
    public bool MakeAnchor(int energyBefore)
    {
	    if(!CanAnchor)
		    return false;
	    
	    if(Axons.Count != 1)
		    return false;
	    
	    _isAnchor = true;
	    
	    IsBursting = false;
        
        Axons[0].From.SetEnergy(Axons[0].From._pureEnergy + energyBefore);
        _pureEnergy = 0;
        
        foreach (var axon in Axons)
        {
	        if (!axon.IsLinked) continue;
	        axon.From.CalcBalance();
	        AnchorUtil.SetAffectedAnchorBalances(axon);
        }
        
        OnAnchorized?.Invoke(this);
        Axons[0].OnAnchorized?.Invoke(Axons[0]);
        return true;
    }

    public bool RangeIsMaxed => RangeLevel >= mods.RangeUpgradeMaxLevel;
    
    public string RangeLevelText => $"Range ({RangeLevel + 1})";

    /// <summary>
    /// CanSpawnHandle is the same test except that it still allows a node that is being leeched.
    /// </summary>
    public bool CanSpawn => _pureEnergy > 0 && fungi.Nodes.Count < GameConstants.MaxNodesPerFungi && !IsLeeching && !IsLeeched;
    public bool CanSpawnHandle => _pureEnergy > 0 && fungi.Nodes.Count < GameConstants.MaxNodesPerFungi && !IsLeeching;

    public bool UpgradeRange()
    {
        if (!CanUpgradeRange)
            return false;
        
        var before = _pureEnergy;
        // The cost is read at the current level before RangeLevel increases, and the event
        // receives the energy before and after payment.
        _pureEnergy -= RangeUpgradeCost;
        RangeLevel += 1;
        OnRangeUpgraded?.Invoke(before, _pureEnergy);
        return true;
    }

    public bool Burst(int startEnergy)
    {
        if(!CanBurst)
            return false;
        
        // CanBurst does not test IsBursting, so this check stops a repeated burst.
        if (IsBursting)
            return false;
	    
        // The caller supplies the burst's starting energy, and it replaces the current energy.
        // Every target of an outgoing axon is then told that a burst is coming.
        _pureEnergy = startEnergy;
        IsBursting = true;
        
        foreach (var axon in Axons)
        {
            if (axon.From == this)
            {
                axon.To.WillReceiveBurst?.Invoke();
            }
        }
        
        return true;
    }

    public int BurstRate => mods.BurstRate(_pureEnergy);

    public override int Energy => !_isSpawning ? base.Energy : virtualEnergy;

    public override string UnitName => fungi.PlayerName;

    public override bool IsRapid => IsBursting || !HasStartedPlaying;

    public bool SmallerSizeOnTop
    {
	    get => _alwaysOnTop;
	    set
	    {
		    _alwaysOnTop = value;
		    // The Position setter runs again after the flag changes.
		    Position = Position;
	    }
    }

    /// <summary>
    /// StopSpawningFrom leaves virtualEnergy unchanged, but Energy stops reading it once
    /// _isSpawning is false.
    /// </summary>
    public void SetSpawningFrom(int energy, bool powerup)
    {
        _isSpawning = true;
        virtualEnergy = energy;
        isSpawningPowerup = powerup;
    }
    
    public void StopSpawningFrom()
    {
        _isSpawning = false;
        isSpawningPowerup = false;
    }
    
    public override void SetIsLeeched(Node by, Action<BaseUnit> willDestroyCallback)
    {
        base.SetIsLeeched(by, willDestroyCallback);
    }

    /// <summary>
    /// Runs when the leech target returns to the pool. If the target was itself leeching, this node
    /// takes over the target's own target. Otherwise a Node target pays out floor(Energy *
    /// TakeOverFactor), so 50 energy with a factor of 0.5 adds 25.
    /// </summary>
    protected void leechingFromUnitWillDestroy(BaseUnit unit)
    {
        EnergyUnit toDestroy = LeechingFrom;

        // Ignores calls from any unit other than the current target.
        if (toDestroy != unit)
        {
            Debug.LogWarning("Destroying leechingFrom isnt unit");
            return;
        }
        
        toDestroy.WillReturnToPool -= leechingFromUnitWillDestroy;

        EnergyUnit old = toDestroy;
        LeechingFrom = null;
        IsLeeching = false;
            
        if (old.IsLeeching)
        {
            StartLeechingFrom(old.LeechingFrom);
        }
        else
        {
            if (old is Node oldNode)
            {
	            SetEnergy(_pureEnergy + Mathf.FloorToInt(oldNode.Energy * mods.TakeOverFactor));
	            // A receive-burst notification is raised, then a stop notification unless this
	            // node is bursting itself.
	            WillReceiveBurst?.Invoke();
	            if(!IsBursting)
	            	WillStopReceiveBurst?.Invoke();
            }
        }
    }
    
    public void StartLeechingFrom(EnergyUnit unit)
    {
	    if(unit.IsLeeched)
		    Debug.LogWarning("Start leeching from already leeching unit");
	    
	    IsLeeching = true;
	    LeechingFrom = unit;
	    // Passes the handler to the target, which calls it when the target is about to return to
	    // the pool.
	    unit.SetIsLeeched(this, leechingFromUnitWillDestroy);
	    
        SharedRenderer?.SetLeechZ();
    }

    protected override void StopIsLeeched()
    {
	    base.StopIsLeeched();

	    if (SharedRenderer != null)
	    {
		    foreach (var axon in Axons)
		    {
			    axon.SharedRenderer.StopNegBalance();
		    }
	    }
    }

    public void InvokeThisNodeStoppedBursting()
    {
        foreach (var axon in Axons)
        {
            if (axon.From == this)
            {
                axon.To.WillStopReceiveBurst?.Invoke();
            }
        }
    }

    public void InvokeWillReceiveBurst()
    {
	    WillReceiveBurst?.Invoke();
    }

    public override void OnEnergyDepleted()
    {
	    base.OnEnergyDepleted();
    }
    
    public override void SmoothDestroy()
    {
	    // Receivers of outgoing axons are told that the burst has ended when a bursting node is
	    // destroyed.
	    base.SmoothDestroy();
	    if (IsBursting)
		    InvokeThisNodeStoppedBursting();
    }

    public bool HasOrIsRoot()
    {
	    return HasOrIsRoot(new HashSet<int>());
    }

    public bool HasOrIsRoot(HashSet<int> considerGone, HashSet<int> traversedAxons = null)
    {
	    return HasOrIsRoot(-1, considerGone, traversedAxons);
    }
    
    /// <summary>
    /// A depth-first search across axons that stops at the first node that is not an anchor and
    /// whose key differs from ignoreSelfNodeKey. Anchors only pass the search along. Axons in
    /// considerGone are skipped, and the shared traversedAxons set stops cycles. For example,
    /// anchor A–anchor B–normal C returns true from A.
    /// </summary>
    public bool HasOrIsRoot(int ignoreSelfNodeKey, HashSet<int> considerGone, HashSet<int> traversedAxons = null)
    {
	    if (Key != ignoreSelfNodeKey && !IsAnchor)
		    return true;
	    
	    if(traversedAxons == null)
		    traversedAxons = new HashSet<int>();
	    
	    foreach (var ax in Axons)
	    {
		    if (traversedAxons.Contains(ax.Key) || considerGone.Contains(ax.Key)) continue;
		    traversedAxons.Add(ax.Key);
		    
		    if (ax.From.HasOrIsRoot(ignoreSelfNodeKey, considerGone, traversedAxons))
			    return true;
		    if (ax.To.HasOrIsRoot(ignoreSelfNodeKey, considerGone, traversedAxons))
			    return true;
	    }

	    return false;
    }

    /// <summary>
    /// A node that is not an anchor passes HasOrIsRoot at once, so for such a node only a missing
    /// axon triggers destruction.
    /// </summary>
    public virtual void ValidateAnchors()
    {
        if (Axons.Count == 0 || !HasOrIsRoot())
        {
            SmoothDestroy();
        }
    }

    public override void FixedUpdate()
    {
	    if (Mods.NoPhysics || IsReturningToPoolOrInPool)
		    return;
	    
	    // An anchor with no axons cannot be held in place, so it is removed.
	    if(IsAnchor && Axons.Count == 0)
	    {
		    SmoothDestroy();
		    return;
	    }
	    
	    // An unlinked node drains its leech target while leeching. Otherwise it is zeroed and
	    // removed once its energy falls below DieOffEnergy.
	    if (Axons.Count == 0)
	    {
		    if(IsLeeching)
		    {
			    SendEnergy(mods.LeechRate(this), LeechingFrom, true);
		    }
		    else
		    {
		        if (_pureEnergy < mods.DieOffEnergy)
		        {
			        _pureEnergy = 0;
		            SmoothDestroy();
		        }
		    }
	    }
    }

    public virtual Fungi Fungi => fungi;

    public virtual void BindToFungi(Fungi fungi)
    {
        this.fungi = fungi;
    }

    /// <summary>
    /// An incoming axon from a node that is not an anchor adds the source's rate, and the second
    /// branch subtracts the source's rate when the axon's target is not an anchor. A leeching
    /// source counts its LeechRate instead of its TransferRate. An incoming axon from an anchor
    /// falls into the second branch and is subtracted when this node is not an anchor. Example: two
    /// normal incoming axons at rate 3 and one outgoing axon at rate 3 give Balance 3 and
    /// StraightBalance 1.
    /// </summary>
    public void CalcBalance()
    {
        Balance = 0;
        StraightBalance = 0;
        foreach (var axon in Axons)
        {
	        if(axon.From == null || axon.To == null || axon.IsReturningToPoolOrInPool)
		        continue;
	        
            if (axon.To == this && !axon.From.IsAnchor)
            {
                Balance += axon.From.IsLeeching ? mods.LeechRate(axon.From) : mods.TransferRate(axon.From);
                StraightBalance++;
            }
            else if(!axon.To.IsAnchor)
            {
                Balance -= axon.From.IsLeeching ? mods.LeechRate(axon.From) : mods.TransferRate(axon.From);
                StraightBalance--;
            }
        }
    }
    
    /// <summary>
    /// Counts every outgoing axon that is not pooled, including anchor axons.
    /// </summary>
    public bool HasOutAxonsOrAnchorAxons
    {
	    get
	    {
		    foreach (var ax in Axons)
		    {
			    if (ax.From == this && !ax.IsReturningToPoolOrInPool)
				    return true;
		    }

		    return false;
	    }
    }
    
    /// <summary>
    /// Same as the test above, but anchor axons are excluded, so only real transport links count.
    /// </summary>
    public bool HasRealOutAxons
    {
	    get
	    {
		    foreach (var ax in Axons)
		    {
			    if (ax.From == this && !ax.IsAnchor && !ax.IsReturningToPoolOrInPool)
				    return true;
		    }

		    return false;
	    }
    }
    
    public int OutRealAxonCount
    {
	    get
	    {
		    int alive = 0;
		    foreach (var ax in Axons)
		    {
			    if (ax.From == this && !ax.IsAnchor && !ax.IsReturningToPoolOrInPool)
				    alive++;
		    }

		    return alive;
	    }
    }
    
    /// <summary>
    /// Returns true only for exactly one match. When there are several, the out value holds the
    /// last one found.
    /// </summary>
    public bool GetTheOneOutAxon(out Axon oneOutAxon)
    {
	    int count = 0;
	    oneOutAxon = null;
	    
	    foreach (var ax in Axons)
	    {
		    if (ax.From == this && !ax.IsAnchor && !ax.IsReturningToPoolOrInPool)
		    {
			    oneOutAxon = ax;
			    count++;
		    }
	    }

	    return count == 1;
    }
    
    /// <summary>
    /// Returns the first matching axon without checking whether there are others.
    /// </summary>
    public Axon GetTheOneOutAxon()
    {
	    foreach (var ax in Axons)
	    {
		    if (ax.From == this && !ax.IsAnchor && !ax.IsReturningToPoolOrInPool)
		    {
			    return ax;
		    }
	    }

	    return null;
    }

    public bool HasInAxons
    {
	    get
	    {
		    foreach (var ax in Axons)
		    {
			    if (ax.To == this)
				    return true;
		    }

		    return false;
	    }
    }

    public bool HasInAxonsOrAnchorAxons
    {
        get
        {
            foreach (var ax in Axons)
            {
                // && binds tighter than ||, so any incoming axon qualifies even when pooled, and
                // other axons qualify only as anchors that are not pooled.
                if (ax.To == this || ax.IsAnchor && !ax.IsReturningToPoolOrInPool)
                    return true;
            }

            return false;
        }
    }
    
    public bool HasAnchorAxons
    {
	    get
	    {
		    foreach (var ax in Axons)
		    {
			    if (ax.IsAnchor && !ax.IsReturningToPoolOrInPool)
				    return true;
		    }

		    return false;
	    }
    }

    public bool HasInAxonLeeching
    {
        get
        {
            foreach (var ax in Axons)
            {
                if (ax.To == this && ax.From.IsLeeching && !ax.IsReturningToPoolOrInPool)
                    return true;
            }
            return false;
        }
    }

    public int StraightBalance { get; set; } = 0;

    public int Balance { get; set; } = 0;

    /// <summary>
    /// Deserialize must read these fields in this exact order. The leech target's key is written
    /// only when the node is leeching.
    /// </summary>
    public override void Serialize(BinaryWriter writer)
    {
	    base.Serialize(writer);
	    writer.Write(RangeLevel);
	    writer.Write(IsBursting);
	    writer.Write(_isAnchor);
	    writer.Write(IsLeeching);
	    
	    if(IsLeeching)
		    writer.Write(LeechingFrom.Key);
    }

    public override void Deserialize(BinaryReader reader)
    {
	    base.Deserialize(reader);
	    RangeLevel = reader.ReadInt32();
	    IsBursting = reader.ReadBoolean();
	    _isAnchor = reader.ReadBoolean();
	    pendingIsLeeching = reader.ReadBoolean();

	    if (pendingIsLeeching)
	    {
		    pendingLeechingFrom = reader.ReadInt32();
	    }
    }

    /// <summary>
    /// Run after every unit has been deserialized so the target can be found. A missing target
    /// throws rather than leaving the node half-leeching.
    /// </summary>
    public override void FinalizeDeserialization(UnitManager unitManager)
    {
	    base.FinalizeDeserialization(unitManager);
	    if (pendingIsLeeching)
	    {
		    pendingIsLeeching = false;
		    EnergyUnit unregLeechingFrom = unitManager.GetUnregisteredEnergyUnit(pendingLeechingFrom);
		    
		    if(unregLeechingFrom == null)
			    throw new Exception("LeechingFrom not found!");
		    
		    StartLeechingFrom(unregLeechingFrom);
	    }
    }
}
