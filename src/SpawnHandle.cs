/*
 * Builds and checks a single spawn request from one origin node: a new node at an empty point, a
 * merge with a node of the same fungi, a leech onto a foreign node or food, or a grab of a
 * powerup. Each public action (New, GrabPU, Leech, Merge) marks the handle used on its first call
 * and runs ValidateAll. That covers terrain, own blob, axon crossings, fog, spacing, range, node
 * cap, energy and target rules, then fills a SpawnOptions with keys and energy figures taken from
 * the session mods. A null result means the request was rejected. The handle listens for the
 * origin returning to its pool from construction until it is used, so once the origin is gone
 * every later action returns null. A powerup is engaged only when the caller asked for it and the
 * origin still holds one.
 */
using UnityEngine;
using System;

public class SpawnHandle {
    protected Node originNode;
    /// <summary>
    /// Captured once at construction, so ValidateAll rejects the request if the origin later
    /// belongs to a different fungi.
    /// </summary>
    protected int fungiKey;
    protected Session session;
    protected bool wantsToUsePowerup;
    
    protected int originPureEnergy {
        get {
            return originNode._pureEnergy;
        }
    }

    public const float MinDistanceFromOrigin = 0.1f;

    public Powerup PotentialPowerup
    {
        get
        {
            return originNode.HoldingPowerup;
        }
    }

    public bool CanUsePowerup
    {
        get
        {
            // OriginDestroyed is tested first because originNode is null after the origin is
            // pooled, and reading PotentialPowerup then would dereference null.
            return !OriginDestroyed && PotentialPowerup != null;
        }
    }

    public bool UsesCutPowerup
    {
        get
        {
            // UsesPowerup is checked first so PotentialPowerup is known to be non-null before its
            // type is read; the same holds for the Long and Haste checks below.
            return UsesPowerup && PotentialPowerup.PowerupType == Powerups.PowerupTypes.Cut;
        }
    }

    public bool UsesLongPowerup
    {
        get
        {
            return UsesPowerup && PotentialPowerup.PowerupType == Powerups.PowerupTypes.Long;
        }
    }

    public bool UsesSpeedPowerup
    {
        get
        {
            return UsesPowerup && PotentialPowerup.PowerupType == Powerups.PowerupTypes.Haste;
        }
    }

    public bool UsesPowerup
    {
        get
        {
            // The setter stores only the wish, and the getter combines it with availability. A
            // handle built with usesPowerup true therefore reports false as soon as the origin no
            // longer holds a powerup.
            return wantsToUsePowerup && CanUsePowerup;
        }
        set
        {
            wantsToUsePowerup = value;
        }
    }

    public bool OriginDestroyed { get; private set; }
    public bool HasFinishedOrAborted { get; protected set; }

    private bool _used;
    public bool Used
    {
        get
        {
            return _used;
        }
        private set
        {
            // Guards against binding or unbinding twice; in the shown code Used is only ever set
            // to true, so the event handler is removed exactly once.
            if (value == _used) return;
            _used = value;

            if (_used) {
                unbindEvents();
            } else {
                bindEvents();
            }
        }
    }

    /// <summary>
    /// All checks are on by default; derived classes can switch off single checks, and ValidateAll
    /// skips each one whose flag is false.
    /// </summary>
    protected bool validateTerrain = true;
    protected bool validateIntersect = true;
    protected bool validateBlob = true;
    protected bool validateMinSpawnDist = true;

    public SpawnHandle(Node fromNode, bool usesPowerup, Session session) {
        originNode = fromNode;
        this.session = session;
        this.fungiKey = fromNode.Fungi.Key;
        UsesPowerup = usesPowerup;
        // Subscribing here lets onOriginWillDestroy mark the handle unusable if the origin is
        // pooled before any action runs.
        bindEvents();
    }

    /****** Constructors *******/
    public virtual SpawnOptions New(Vector2 worldPos) {
        if (Used) return null;
        // Set before validation, so a handle yields at most one result: a failed call still
        // consumes it, and a second call returns null.
        Used = true;
        if (!ValidateAll(worldPos, null)) return null;
        return GetNewOptions(worldPos);
    }

    public virtual SpawnOptions GrabPU(EnergyUnit targetUnit) {
        if (Used) return null;
        Used = true;
        if (!ValidateAll(targetUnit.Position, targetUnit)) return null;
        return GetGrabPUOptions(targetUnit);
    }

    public virtual SpawnOptions Leech(EnergyUnit targetUnit)
    {
        if (Used) return null;
        Used = true;

        if (targetUnit == null) return null;
        // A target that is already leeched cannot be leeched again, and a node of the handle's own
        // fungi is a merge target rather than a leech target.
        if (targetUnit.IsLeeched) return null;

        var node = targetUnit as Node;
        if (node != null && node.Fungi.Key == fungiKey) return null;

        if (!ValidateAll(targetUnit.Position, targetUnit)) return null;
        return GetLeechOptions(targetUnit);
    }


    public virtual SpawnOptions Merge(EnergyUnit targetUnit)
    {
        if (Used) return null;
        Used = true;

        if (targetUnit == null) return null;
        if (!ValidateAll(targetUnit.Position, targetUnit)) return null;

        // Merge accepts only a node of the same fungi; food, powerups and foreign nodes return
        // null here even after passing ValidateAll.
        var node = (targetUnit as Node);
        if (node == null) return null;
        if (node.Fungi.Key != fungiKey) return null;

        return GetMergeOptions(targetUnit);
    }

    /* Options getters */
    private SpawnOptions GetNewOptions(Vector2 worldPos)
    {
        // TotalPureEnergy is the distance cost from origin to worldPos, and NewPureNodeEnergy is
        // the node energy from the mods. SpawnOptions.Cost is their difference. EngagedPowerupKey
        // is -1 when no powerup is engaged.
        return new SpawnOptions
        {
            FungiKey = fungiKey,
            SpawnType = SpawnOptions.SpawnTypes.New,
            OriginKey = originNode.Key,
            OriginPureEnergy = originPureEnergy,
            NewPureNodeEnergy = NewNodeEnergy,
            TotalPureEnergy = RequiredEnergy(worldPos, session.Mods),
            WorldPos = worldPos,

            EngagedPowerupKey = UsesPowerup ? PotentialPowerup.Key : -1
        };
    }

    private SpawnOptions GetGrabPUOptions(EnergyUnit targetUnit)
    {
        // No EngagedPowerupKey is set, so it keeps its field default of -1, and both energy
        // amounts are zero.
        return new SpawnOptions
        {
            FungiKey = fungiKey,
            SpawnType = SpawnOptions.SpawnTypes.GrabPU,
            OriginKey = originNode.Key,
            OriginPureEnergy = originPureEnergy,
            TargetKey = targetUnit.Key,
            TotalPureEnergy = RequiredEnergy(targetUnit.Position, session.Mods),
            WorldPos = targetUnit.Position,
            NewPureNodeEnergy = 0,
            TargetUnitPureEnergy = 0,
        };
    }

    private SpawnOptions GetMergeOptions(EnergyUnit targetUnit)
    {
        return new SpawnOptions
        {
            FungiKey = fungiKey,
            SpawnType = SpawnOptions.SpawnTypes.Merge,
            OriginKey = originNode.Key,
            OriginPureEnergy = originPureEnergy,
            TargetKey = targetUnit.Key,
            TotalPureEnergy = RequiredEnergy(targetUnit.Position, session.Mods),
            WorldPos = targetUnit.Position,
            TargetUnitPureEnergy = targetUnit.Energy,

            EngagedPowerupKey = UsesPowerup ? PotentialPowerup.Key : -1
        };
    }

    private SpawnOptions GetLeechOptions(EnergyUnit targetUnit)
    {
        return new SpawnOptions
        {
            FungiKey = fungiKey,
            SpawnType = SpawnOptions.SpawnTypes.Leech,
            OriginKey = originNode.Key,
            OriginPureEnergy = originPureEnergy,
            TargetKey = targetUnit.Key,
            TotalPureEnergy = RequiredEnergy(targetUnit.Position, session.Mods),
            WorldPos = targetUnit.Position,
            NewPureNodeEnergy = NewNodeEnergy,
            TargetUnitPureEnergy = targetUnit.Energy,

            EngagedPowerupKey = UsesPowerup ? PotentialPowerup.Key : -1
        };
    }


    /********* Validators **********/
    protected virtual bool ShouldValidateFog {
        get {
            // Depends on the powerup the origin holds, not on whether this handle uses it, and
            // only applies when the origin's controller is local.
            return originNode.HoldingPowerupType == Powerups.PowerupTypes.Long && originNode.Fungi.Controller.IsLocal;
        }
    }

    protected bool ValidateAll(Vector2 worldPos, BaseUnit targetUnit) {
        // Owner, leech and destroyed checks come first because they depend only on the origin.
        if (originNode.Fungi.Key != fungiKey) return false;
        if (originNode.IsLeeched) return false;
        if (OriginDestroyed) return false;
        if (validateTerrain && !session.Terrain.ValidateLineSegment(OriginPosition, worldPos)) return false;
        // Only a spawn onto empty ground is refused when the point already lies on this fungi's
        // area; a spawn onto a target unit skips this check.
        if (validateBlob && targetUnit == null && session.UnitManager.Buckets.IsOnFungi(worldPos, fungiKey)) return false;
        if (!validatePowerup(targetUnit)) return false;
        if (shouldValidateIntersect() &&
            session.UnitManager.Query.AxonIntersection(originNode.Position, worldPos, fungiKey)) return false;
        if (!ValidateFog(worldPos)) return false;
        if (validateMinSpawnDist && !isDistanceOK(worldPos, targetUnit)) return false;

        // For example, with Range 5 a target 3 units away passes the range test. The energy that
        // mods.DistanceToEnergy returns for distance 3 must then not exceed the origin's pure
        // energy, the fungi must be below MaxNodesPerFungi, and the target rules must hold.
        float maxRange = UsesLongPowerup ? originNode.LongRange : originNode.Range;
        return (originNode.Fungi.Nodes.Count < GameConstants.MaxNodesPerFungi &&
                Vector2.Distance(originNode.Position, worldPos) <= maxRange &&
                RequiredEnergy(worldPos, session.Mods) <= originPureEnergy &&
                validateTargetUnit(targetUnit));
    }

    protected bool shouldValidateIntersect() {
        // The Cut powerup lets the new axon cross other axons, so the intersection query is
        // skipped while it is engaged.
        return !UsesCutPowerup && validateIntersect;
    }

    protected bool validatePowerup(BaseUnit targetUnit) {
        if (!UsesPowerup) return true;
        
        Powerups.PowerupTypes powType = originNode.HoldingPowerup.PowerupType;
        // GrabPU and any other type fall to the default and pass; Merge also passes whether the
        // target is leeching.
        switch (GetSpawnType(targetUnit)) {
            case SpawnOptions.SpawnTypes.Leech:
                    return Powerups.CanLeech(powType);
            case SpawnOptions.SpawnTypes.Merge:
                    return Powerups.CanMerge(powType, targetUnit.IsLeeching);
            case SpawnOptions.SpawnTypes.New:
                    return Powerups.CanNew(powType);
            default:
                return true;
        }
    }

    protected bool ValidateFog(Vector2 worldPos) {
        if (!ShouldValidateFog) return true;

        // Worked case: origin (0,0) and target (3,4) give magnitude 5 and a probe at (6,8), 5
        // units beyond the target. When the target equals the origin, the normalized vector is
        // zero and the probe sits on the origin.
        Vector2 dirVec = worldPos - OriginPosition;
        float origMag = dirVec.magnitude;
        Vector2 probeEnd = OriginPosition + dirVec.normalized * Mathf.Max(0, origMag + 5f);

        return originNode.Fungi.Controller.Fog.IsVisible(new SuperGrid2D.Point(probeEnd));
    }

    protected bool isDistanceOK(Vector2 worldPos, BaseUnit targetUnit) {
        // don't check when spawning onto a target unit
        if (targetUnit != null) return true;
        // Only spawns onto empty ground are spaced out; the spawn fails when the query reports a
        // core within MinSpawnDistanceFromNode of the point.
        if (session.UnitManager.Query.IsCoreInRange(worldPos, GameConstants.MinSpawnDistanceFromNode)) return false;
        return true;
    }

    public SpawnOptions.SpawnTypes GetSpawnType(BaseUnit targetUnit) {
        // An own node maps to Merge, a foreign node or food maps to Leech, and a powerup maps to
        // GrabPU. Null, or any other unit type, maps to New.
        if (targetUnit != null) {
            if (targetUnit is Node) {
                if ((targetUnit as Node).Fungi.Key == fungiKey) return SpawnOptions.SpawnTypes.Merge;
                return SpawnOptions.SpawnTypes.Leech;
            }
            
            if (targetUnit is Food) return SpawnOptions.SpawnTypes.Leech;
            if (targetUnit is Powerup) return SpawnOptions.SpawnTypes.GrabPU;
        }

        return SpawnOptions.SpawnTypes.New;
    }

    protected bool validateTargetUnit(BaseUnit target) {
        if (target == null) return true;

        var energyUnit = target as EnergyUnit;
        if (energyUnit != null) {
            var node = target as Node;
            if (node != null) {
                // Anchors are never targets, and neither is a node of a fungi that has spawned no
                // nodes and is not local.
                if (node.IsAnchor) return false;
                if (!node.Fungi.HasSpawnedNodesOrIsLocal) return false;

                if (node.Fungi.Key == fungiKey) {
                    // An anchor origin may merge with its own node only if that node is not
                    // leeching.
                    if (node.IsLeeching && originNode.IsAnchor) return false;
                    return true;
                }

                if (originNode.IsAnchor) return false;
                // A foreign node that is leeching from a node is a valid target only when that
                // node belongs to a different fungi than the origin; otherwise it must not already
                // be leeched.
                if (node.IsLeeching && node.LeechingFrom.UnitType == BaseUnit.UnitTypes.Node) {
                    return (node.LeechingFrom as Node).Fungi != originNode.Fungi;
                }
                return !node.IsLeeched;
            }

            if (energyUnit.UnitType == BaseUnit.UnitTypes.Powerup) {
                // A powerup can be grabbed only if it is not leeched and the origin holds no
                // powerup. Other energy units, such as food, need an unleeched target and a
                // non-anchor origin. Units that are not energy units pass.
                if (energyUnit.IsLeeched || originNode.IsHoldingPowerup) return false;
            } else if (energyUnit.IsLeeched || originNode.IsAnchor) {
                return false;
            }
        }

        return true;
    }


    public int NewNodeEnergy {
        get {
            return session.Mods.NewNodeEnergy;
        }
    }

    public int RequiredEnergy(Vector2 targetPosition, Mods mods) {
        // Both formulas take the straight-line distance and the origin's range level, and only the
        // mods mapping differs when the Long powerup is engaged.
        if (UsesLongPowerup) {
            return GetLongDistanceEnergy(mods, originNode.Position, targetPosition, originNode.RangeLevel);
        } else {
            return GetDistanceEnergy(mods, originNode.Position, targetPosition, originNode.RangeLevel);
        }
    }

    /// <summary>
    /// Gives the same value as NewNodeEnergy without needing a handle instance.
    /// </summary>
    public static int GetNewNodeEnergy(Mods mods) {
        return mods.NewNodeEnergy;
    }

    public static int GetDistanceEnergy(Mods mods, Vector2 originPos, Vector2 targetPos, int originRangeLevel) {
        float distance = Vector2.Distance(originPos, targetPos);
        return mods.DistanceToEnergy(distance, originRangeLevel);
    }

    public static int GetLongDistanceEnergy(Mods mods, Vector2 originPos, Vector2 targetPos, int originRangeLevel) {
        float distance = Vector2.Distance(originPos, targetPos);
        return mods.LongDistanceToEnergy(distance, originRangeLevel);
    }

    public Vector2 OriginPosition {
        get {
            return originNode.Position;
        }
    }

    void bindEvents() {
        originNode.WillReturnToPool += onOriginWillDestroy;
    }

    protected void unbindEvents() {
        // Guards against an origin that has already been cleared.
        if (originNode != null) {
            originNode.WillReturnToPool -= onOriginWillDestroy;
        }
    }

    /// <summary>
    /// Used is set while the origin is still known, so unbindEvents removes this handler from it;
    /// after this every validation fails through OriginDestroyed.
    /// </summary>
    protected virtual void onOriginWillDestroy(BaseUnit unit) {
        Used = true;
        originNode = null;
        OriginDestroyed = true;
    }
}
